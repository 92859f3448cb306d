/*
 * Holds the state of one stream channel: its saved name, URL and options, live status flags, audio
 * and silence tracking, and the WinForms controls of its row so that other code can update them.
 * Only Name, Url, ShowMusicTitles, Monitoring, Recording and Schedule are written by
 * ConfigService.Save, so every other property starts at its default after loading.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace StreamRecorders2
{
    public class ChannelInfo
    {
        public string Name { get; set; } = "";
        public string Url { get; set; } = "";
        public bool IsOnline { get; set; } = false;
        public string Status { get; set; } = "Offline";
        public string CurrentSong { get; set; } = "";
        public bool AlertSent { get; set; }
        public bool OfflineConfirmationRunning { get; set; }

        /// <summary>
        /// The control properties are nullable because they stay null until a row's controls are
        /// assigned, which includes every object rebuilt by ConfigService.Load.
        /// </summary>
        public Label? StatusLabel { get; set; }
        public bool Recording { get; set; }
        public Button? RecButton { get; set; }
        public bool Monitoring { get; set; }
        public Button? PlayButton { get; set; }
        public CancellationTokenSource? MonitorToken { get; set; }
        public Label? NameLabel { get; set; }
        public Panel? RowPanel { get; set; }
        public CancellationTokenSource? RecordToken { get; set; }
        public bool Listening { get; set; }
        public Button? ListenButton { get; set; }
        public Label? SongLabel { get; set; }
        public Panel? Meter1 { get; set; }
        public Panel? Meter2 { get; set; }
        public Panel? Meter3 { get; set; }
        public int ActivityLevel { get; set; } = 0;
        /// <summary>
        /// DateTime.MinValue marks "never" for LastActivity and SilenceStartTime, and
        /// LastSoundTime, having no initializer, starts at that same value.
        /// </summary>
        public DateTime LastActivity { get; set; } = DateTime.MinValue;
        public int AnimationFrame { get; set; } = 0;
        public bool ShowMusicTitles { get; set; } = false;
        public float AudioLevel { get; set; } = 0;
        public bool SilenceDetected { get; set; } = false;
        public DateTime LastSoundTime { get; set; }
        public bool SilenceAlertSent { get; set; } = false;
        public DateTime SilenceStartTime { get; set; } = DateTime.MinValue;
        public AudioAnalyzer? AudioAnalyzer { get; set; }
        public Label? LevelLabel { get; set; }
        public SilenceDetector? SilenceDetector { get; set; }
        public CancellationTokenSource? ChannelMonitorToken { get; set; }
        public CancellationTokenSource? ChannelRecordToken { get; set; }
        public string Bitrate { get; set; } = "";
        public Label? BitrateLabel { get; set; }
        /// <summary>
        /// The schedule is created together with the channel, and ConfigService saves and restores
        /// it with the channel's other persistent fields.
        /// </summary>
        public RecordingSchedule Schedule { get; set; } = new();
        public bool RecordingBySchedule { get; set; } = false;
    }
}
