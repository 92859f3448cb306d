/*
 * Monitors, plays and records a list of audio stream channels, each shown as one row of controls
 * in a scrolling panel. The channels come from ConfigService, and ConfigService.Save rewrites the
 * whole list after each add, edit, schedule change or delete. For every channel, StartMonitoring
 * starts three loops on one shared cancellation token: stream connection and read-timeout checks,
 * metadata polling, and audio level. Each loop writes its results onto the ChannelInfo and queues
 * control updates through BeginInvoke. Form timers check the weekly recording schedule every
 * minute, animate the activity meters every 300 ms, and run archiving and cleanup every hour. One
 * WaveOutEvent and MediaFoundationReader pair is shared, so only one channel can be listened to at
 * a time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Http;
using System.Windows.Forms;
using NAudio.Wave;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json;
using NAudio.CoreAudioApi;
using System.Linq;
using System.Collections.Concurrent;


namespace StreamRecorders2
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Hourly timer. The constructor wires it to CleanupTimer_Tick and also runs the same two
        /// calls once before its first tick.
        /// </summary>
        private readonly System.Windows.Forms.Timer cleanupTimer = new System.Windows.Forms.Timer();
        private void CleanupTimer_Tick(object sender, EventArgs e)
        {
            // Archive runs before Cleanup on every tick and at startup.
            ArchiveService.Archive();
            RecordingCleanupService.Cleanup();
        }
        /// <summary>
        /// One client is shared by every monitoring loop of every channel. All calls here use
        /// ResponseHeadersRead, so the 5-second timeout covers getting the response headers, not
        /// the stream read that follows.
        /// </summary>
        readonly HttpClient httpClient = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(5)
        };
        /// <summary>
        /// Multiplier for every pixel position in AddChannelRow. It keeps the value 1 until the
        /// constructor measures the screen DPI.
        /// </summary>
        float dpiScale = 1f;
        /// <summary>
        /// Shared by the timers, the row handlers and ConfigService.Save. A delete removes the
        /// channel from this list, and after that no timer tick visits it.
        /// </summary>
        List<ChannelInfo> channels = new List<ChannelInfo>();
        System.Windows.Forms.Timer scheduleTimer = new System.Windows.Forms.Timer();
        System.Windows.Forms.Timer activityTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// One player for the whole form. BtnListen_Click and UpdateChannelStatus stop and dispose
        /// it before it is replaced or cleared.
        /// </summary>
        WaveOutEvent audioOutput;
        MediaFoundationReader audioReader;
        /// <summary>
        /// The channel whose audio currently plays through audioOutput, or null when nothing plays.
        /// </summary>
        ChannelInfo currentListenChannel;
        public MainForm()
        {
            InitializeComponent();
            Text = "Bluecrest Streams Recorder v2.0.2";
            WindowState = FormWindowState.Maximized;

            MinimumSize = new Size(1200, 700);

            this.AutoScroll = true;

            // CreateGraphics reports the current DPI. At 144 DPI, dpiScale becomes 1.5 and a
            // 560-pixel row is drawn 840 pixels wide.
            using (Graphics g = CreateGraphics())
            {
                dpiScale = g.DpiX / 96f;
            }

            // This replaces the empty list created by the field initializer.
            channels = ConfigService.Load();

            foreach (var channel in channels)
            {
                // A saved Recording flag is not a running recording; every row starts at 🔴.
                channel.Recording = false;
                AddChannelRow(channel);
                // Every loaded channel starts monitoring straight away. Its Play button then reads
                // ⏸.
                StartMonitoring(channel);
            }

            // Schedule slots are two hours long, so a one-minute tick starts or stops a recording
            // within about a minute of a slot boundary.
            scheduleTimer.Interval = 60000;
            scheduleTimer.Tick += ScheduleTimer_Tick;
            scheduleTimer.Start();

            // Runs one check now so startup does not wait a full minute. StartRecording still
            // skips any channel whose Status does not yet read "Online".
            CheckRecordingSchedule();


            // Drives the meter animation in ActivityTimer_Tick. At 300 ms per frame, its four
            // frames repeat every 1.2 s.
            activityTimer.Interval = 300;
            activityTimer.Tick += ActivityTimer_Tick;
            activityTimer.Start();

            cleanupTimer.Interval = 3600000; // 1 hour
            cleanupTimer.Tick += CleanupTimer_Tick;
            cleanupTimer.Start();

            // Once immediately at startup
            ArchiveService.Archive();
            RecordingCleanupService.Cleanup();
        }

        void ScheduleTimer_Tick(object sender, EventArgs e)
        {
            CheckRecordingSchedule();
        }

        void CheckRecordingSchedule()
        {
            DateTime now = DateTime.Now;

            // DayOfWeek counts Sunday as 0. Adding 6 modulo 7 makes Monday 0 and Sunday 6.
            int day = ((int)now.DayOfWeek + 6) % 7;
            int slot = now.Hour / 2;

            // Each day has 12 two-hour slots, so the index runs from 0 to 83. For example,
            // Wednesday 14:30 gives day (3+6)%7 = 2 and slot 14/2 = 7, so the index is 2*12+7 =
            // 31.
            int index = day * 12 + slot;

            foreach (var channel in channels)
            {
                // Slots must hold at least 84 entries, or this indexing throws and the rest of the
                // check stops.
                bool shouldRecord = channel.Schedule.Slots[index];

                // StartRecording returns early for a channel that is not Online. An active slot
                // therefore retries on each minute tick until the channel comes online.
                if (shouldRecord && !channel.Recording)
                {
                    StartRecording(channel, true);
                }

                // Only recordings that the schedule started are stopped here. A recording started
                // by hand keeps running after its slot ends.
                if (!shouldRecord &&
                    channel.Recording &&
                    channel.RecordingBySchedule)
                {
                    StopRecording(channel);
                }
            }
        }

        void btnSettings_Click(object sender, EventArgs e)
        {
            using (var form = new SettingsMainForm())
                form.ShowDialog();
        }


        /// <summary>
        /// Builds one fixed-layout row and stores each live control on the ChannelInfo. The
        /// monitoring loops and timers update those controls directly instead of searching the row.
        /// All coordinates are design pixels multiplied by dpiScale.
        /// </summary>
        void AddChannelRow(ChannelInfo channel)
        {
            var tooltip = new ToolTip();
            var row = new Panel();
            channel.RowPanel = row;
            // A 560 by 95 design-pixel row. At 1.25 scaling it becomes 700 by 118, because the
            // cast truncates 118.75.
            row.Width = (int)(560 * dpiScale);
            row.Height = (int)(95 * dpiScale);
            row.BorderStyle = BorderStyle.FixedSingle;
            row.BackColor = Color.White;

            var status = new Label();
            status.Text = channel.Status;
            channel.StatusLabel = status;
            status.Left = (int)(10 * dpiScale);
            status.Top = (int)(15 * dpiScale);
            status.Width = (int)(60 * dpiScale);
            status.Font = new Font(status.Font, FontStyle.Bold);

            // Only the exact string "Online" shows green. Any other status, including an empty
            // one, shows red.
            if (channel.Status == "Online")
                status.ForeColor = Color.DarkGreen;
            else
                status.ForeColor = Color.Red;

            var name = new Label();
            name.Text = channel.Name;
            name.Left = (int)(70 * dpiScale);
            name.Top = (int)(15 * dpiScale);
            name.Width = (int)(90 * dpiScale);
            channel.NameLabel = name;

            var song = new Label();
            song.Text = "No metadata";
            song.Left = (int)(50 * dpiScale);
            song.Top = (int)(55 * dpiScale);
            song.Width = (int)(280 * dpiScale);
            song.ForeColor = Color.Black;
            channel.SongLabel = song;

            var bitrate = new Label();
            bitrate.Text = "No bitrate";

            bitrate.Left = (int)(160 * dpiScale);
            bitrate.Top = (int)(15 * dpiScale);
            bitrate.Width = (int)(100 * dpiScale);
            bitrate.Height = (int)(25 * dpiScale);

            var level = new Label();
            // Placeholder text until OnLevelChanged receives a level from a silence detector.
            level.Text = "-8 dB";

            level.Left = (int)(440 * dpiScale);
            level.Top = (int)(55 * dpiScale);
            level.Width = (int)(80 * dpiScale);

            level.ForeColor = Color.DarkGreen;

            channel.LevelLabel = level;

            Button play = new Button();

            play.Text = "▶";
            tooltip.SetToolTip(play, "Play");
            play.Left = (int)(260 * dpiScale);
            play.Top = (int)(12 * dpiScale);
            play.Width = (int)(40 * dpiScale);
            play.Height = (int)(25 * dpiScale);
            // Every button in the row carries its channel in Tag. The shared Click handlers
            // recover the channel from Tag instead of keeping a lookup from control to channel.
            play.Tag = channel;

            channel.PlayButton = play;

            play.Click += BtnPlay_Click;

            var rec = new Button();
            rec.Text = "🔴";

            rec.ForeColor = Color.Red;

            tooltip.SetToolTip(rec, "Rec");

            rec.Left = (int)(310 * dpiScale);
            rec.Top = (int)(12 * dpiScale);
            rec.Width = (int)(40 * dpiScale);
            rec.Height = (int)(25 * dpiScale);
            rec.Tag = channel;

            channel.RecButton = rec;

            rec.Click += BtnRec_Click;

            Button schedule = new Button();

            schedule.Text = "📅";
            tooltip.SetToolTip(schedule, "Recording schedule");

            schedule.Left = (int)(360 * dpiScale);
            schedule.Top = (int)(12 * dpiScale);

            schedule.Width = (int)(40 * dpiScale);
            schedule.Height = (int)(25 * dpiScale);
            schedule.Tag = channel;

            schedule.Click += BtnSchedule_Click;

            Button settings = new Button();

            settings.Text = "⚙";
            tooltip.SetToolTip(settings, "Settings");

            settings.Left = (int)(410 * dpiScale);
            settings.Top = (int)(12 * dpiScale); settings.Width = (int)(40 * dpiScale);
            settings.Height = (int)(25 * dpiScale);

            settings.Tag = channel; settings.Click += BtnChannelSettings_Click;

            var del = new Button();

            del.Text = "🗑";

            tooltip.SetToolTip(del, "Delete");

            del.Left = (int)(460 * dpiScale);
            del.Top = (int)(12 * dpiScale);
            del.Width = (int)(40 * dpiScale);
            del.Height = (int)(25 * dpiScale);
            del.Tag = channel;

            del.Click += BtnDelete_Click;

            var listen = new Button();
            listen.Text = "🔇";
            tooltip.SetToolTip(listen, "Listen");

            listen.Left = (int)(510 * dpiScale);
            listen.Width = (int)(40 * dpiScale);
            listen.Top = (int)(12 * dpiScale);
            listen.Height = (int)(25 * dpiScale);
            listen.Tag = channel;

            listen.Click += BtnListen_Click;
            channel.ListenButton = listen;

            // The three meter blocks that ActivityTimer_Tick colours green or grey to animate
            // activity.
            var meter1 = new Panel();
            meter1.Left = (int)(360 * dpiScale);
            meter1.Top = (int)(55 * dpiScale);
            meter1.Width = (int)(20 * dpiScale);
            meter1.Height = (int)(15 * dpiScale);
            meter1.BackColor = Color.DarkGreen;

            var meter2 = new Panel();
            meter2.Left = (int)(390 * dpiScale);
            meter2.Top = (int)(55 * dpiScale);
            meter2.Width = (int)(20 * dpiScale);
            meter2.Height = (int)(15 * dpiScale);
            meter2.BackColor = Color.DarkGreen;

            var meter3 = new Panel();
            meter3.Left = (int)(420 * dpiScale);
            meter3.Top = (int)(55 * dpiScale);
            meter3.Width = (int)(20 * dpiScale);
            meter3.Height = (int)(15 * dpiScale);
            meter3.BackColor = Color.DarkGreen;

            channel.Meter1 = meter1;
            channel.Meter2 = meter2;
            channel.Meter3 = meter3;

            row.Controls.Add(status);
            row.Controls.Add(name); row.Controls.Add(bitrate);
            channel.BitrateLabel = bitrate;


            row.Controls.Add(song);
            row.Controls.Add(level);
            row.Controls.Add(play);
            row.Controls.Add(rec);
            row.Controls.Add(schedule);
            row.Controls.Add(settings);
            row.Controls.Add(del);
            row.Controls.Add(listen);
            row.Controls.Add(meter1);
            row.Controls.Add(meter2);
            row.Controls.Add(meter3);

            // pnlChannels is a FlowLayoutPanel, so rows are placed one after another and wrap at
            // the panel's edge. Any Left or Top set on the row is ignored.
            pnlChannels.Controls.Add(row);
        }

        /// <summary>
        /// Creates, shows and saves a new channel. Its monitoring begins only when its ▶ button is
        /// clicked, or on the next start through the constructor.
        /// </summary>
        void btnAdd_Click(object sender, EventArgs e)
        {
            using AddChannelForm form = new AddChannelForm();

            if (form.ShowDialog() == DialogResult.OK)
            {
                ChannelInfo channel = new ChannelInfo();

                channel.Name = form.ChannelName;
                channel.Url = form.ChannelUrl;

                channel.ShowMusicTitles =
                    form.ShowMusicTitles;

                // The channel goes into the list before the save, so the saved configuration
                // includes it.
                channels.Add(channel);

                AddChannelRow(channel);
                ConfigService.Save(channels);
            }
        }

        private async void BtnPlay_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            ChannelInfo channel = (ChannelInfo)btn.Tag;
            // Monitoring acts as the toggle: a click starts monitoring when it is false and pauses
            // it when it is true.
            if (!channel.Monitoring)
            {
                StartMonitoring(channel);
            }
            else
            {
                channel.Monitoring = false;

                // Cancelling this token ends all three loops that StartMonitoring started with it.
                channel.MonitorToken?.Cancel();

                channel.IsOnline = false;
                channel.AnimationFrame = 0;

                btn.Text = "▶";

                // Showing the channel offline also stops playback if this channel is the one being
                // listened to.
                UpdateChannelStatus(channel, false);
            }
        }

        void BtnSchedule_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;

            ChannelInfo channel =
                (ChannelInfo)btn.Tag;

            // ScheduleForm is handed the channel's own Schedule instance. Only an OK result saves
            // the channel list.
            using (ScheduleForm form =
                new ScheduleForm(channel.Schedule))
            {
                if (form.ShowDialog() ==
                    DialogResult.OK)
                {
                    ConfigService.Save(channels);
                }
            }
        }

        async Task MonitorChannel(
        ChannelInfo channel,
        CancellationToken token)
        {

            while (!token.IsCancellationRequested)
            {
                try
                {
                    bool online;

                    using (var response =
                        await httpClient.GetAsync(
                            channel.Url,
                            HttpCompletionOption.ResponseHeadersRead,
                            token))
                    {
                        online = response.IsSuccessStatusCode;

                        // ACTIVITY
                        if (online)
                            channel.LastActivity =
                                DateTime.Now;

                        if (online)
                        {
                            channel.IsOnline = true;
                            channel.AlertSent = false;
                        }
                        else
                        {
                            if (channel.IsOnline &&
                                !channel.AlertSent)
                            {
                                try
                                {
                                    await EmailService.SendOfflineAlert(channel.Name);
                                }
                                catch { }

                                channel.AlertSent = true;
                            }

                            channel.IsOnline = false;
                        }

                        BeginInvoke(new Action(() =>
                        {
                            UpdateChannelStatus(channel, online);
                        }));
                    }
                }
                catch
                {
                    channel.IsOnline = false;

                    // ACTIVITY RESET
                    channel.LastActivity = DateTime.MinValue;

                    BeginInvoke(new Action(() =>
                    {
                        UpdateChannelStatus(channel, false);
                    }));
                }

                try
                {
                    await Task.Delay(1000, token); // check channel availability every second
                }
                catch
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Updates the channel's status text, colours and playback. Callers on background paths
        /// reach it through BeginInvoke, so its control access runs on the UI thread.
        /// </summary>
        void UpdateChannelStatus(ChannelInfo channel, bool online)
        {
            bool wasOnline =
                channel.Status == "Online";

            channel.Status =
                online ? "Online" : "Offline";

            // channel.Status is updated even for a channel without a row. StartRecording and
            // BtnListen_Click depend on that string.
            if (channel.StatusLabel == null)
                return;

            channel.StatusLabel.Text =
                channel.Status;

            channel.StatusLabel.ForeColor =
                online
                    ? Color.DarkGreen
                    : Color.Red;

            if (channel.RowPanel != null)
            {
                channel.RowPanel.BackColor =
                    online
                        ? Color.White
                        : Color.MistyRose;
            }

            // Going offline stops and disposes the shared player only when this channel is the one
            // listening. The ▶ and 🔇 states then match again.
            if (!online && channel.Listening)
            {
                audioOutput?.Stop();
                audioOutput?.Dispose();
                audioReader?.Dispose();

                audioOutput = null;
                audioReader = null;

                channel.Listening = false;

                if (channel.ListenButton != null)
                    channel.ListenButton.Text = "🔇";

                if (currentListenChannel == channel)
                    currentListenChannel = null;
            }
        }

        void BtnRec_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            ChannelInfo channel = (ChannelInfo)btn.Tag;

            // Recording acts as the toggle. A start from this button passes bySchedule as false,
            // so the schedule will not stop it at the end of a slot.
            if (!channel.Recording)
            {
                StartRecording(channel);
            }
            else
            {
                StopRecording(channel);
            }
        }

        /// <summary>
        /// Records until the token is cancelled or RecordStream ends. async void lets the button
        /// and timer handlers call it without waiting, so all failures must be handled in this
        /// method's own catch.
        /// </summary>
        async void StartRecording(ChannelInfo channel, bool bySchedule = false)
        {
            // This is set even if the method returns early. The next schedule tick passes true
            // again anyway.
            channel.RecordingBySchedule = bySchedule;

            // An offline channel is not recorded. A manual click shows nothing, and a scheduled
            // start retries at the next minute tick.
            if (channel.Status != "Online")
                return;         
            if (channel.Recording)
                return;

            var recordToken =
                new CancellationTokenSource();
            try
            {
                // Recording is set before RecordStream is called so that a second click or
                // schedule tick sees it. The catch puts it back if the recording fails.
                channel.Recording = true;

                if (channel.RecButton != null)
                    channel.RecButton.Text = "⏹";

                channel.RecordToken = recordToken;

                // Control returns to the UI here while RecordStream runs. The token set up above
                // is the only way to stop it.
                await RecorderService.RecordStream(
                    channel,
                    channel.RecordToken.Token);
            }
            catch (Exception ex)
            {
                // ⏹ and Delete cancel the token and have already put the row back; a newer
                // recording may be running on it by now.
                if (recordToken.IsCancellationRequested)
                    return;

                MessageBox.Show(ex.Message);

                channel.Recording = false;

                if (channel.RecButton != null)
                    channel.RecButton.Text = "🔴";
            }
        }

        /// <summary>
        /// Cancels the running recording and puts the row back to its not-recording state at once,
        /// without waiting for RecordStream to finish.
        /// </summary>
        void StopRecording(ChannelInfo channel)
        {
            if (!channel.Recording)
                return;

            // Cancelling makes RecordStream end through StartRecording's catch, which returns
            // without a message because the token is cancelled.
            channel.RecordToken?.Cancel();

            channel.Recording = false;

            // If the schedule still covers the current slot, the next minute tick starts a new
            // scheduled recording.
            channel.RecordingBySchedule = false;

            if (channel.RecButton != null)
                channel.RecButton.Text = "🔴";
        }

        /// <summary>
        /// Asks for confirmation, then removes the channel's row, stops its loops and recording,
        /// and saves the list without it.
        /// </summary>
        void BtnDelete_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            ChannelInfo channel = (ChannelInfo)btn.Tag;
            var result = MessageBox.Show(
                "Delete '" + channel.Name + "'?",
                "Confirm",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);

            if (result != DialogResult.Yes)
                return;
            // Removing the panel first takes the buttons out of view, so no further clicks reach
            // this channel's handlers.
            if (channel.RowPanel != null)
            {
                pnlChannels.Controls.Remove(channel.RowPanel);
                channel.RowPanel.Dispose();
            }

            // A deleted channel stops monitoring and recording, as Pause and Stop do.
            channel.Monitoring = false;
            channel.MonitorToken?.Cancel();
            StopRecording(channel);

            // Timers iterate the list, so after this removal no schedule or meter tick visits the
            // channel.
            channels.Remove(channel);
            ConfigService.Save(channels);
        }


        /// <summary>
        /// Reuses AddChannelForm to edit an existing channel, filled with the current values.
        /// </summary>
        void BtnChannelSettings_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            ChannelInfo channel = (ChannelInfo)btn.Tag;

            using AddChannelForm form = new AddChannelForm();

            form.ChannelName = channel.Name;
            form.ChannelUrl = channel.Url;
            form.ShowMusicTitles = channel.ShowMusicTitles;

            // Cancelling the dialog leaves the channel unchanged.
            if (form.ShowDialog() == DialogResult.OK)
            {
                channel.Name = form.ChannelName;
                channel.Url = form.ChannelUrl;
                channel.ShowMusicTitles = form.ShowMusicTitles;


                if (channel.NameLabel != null)
                {
                    channel.NameLabel.Text = channel.Name;
                }

                // The loops read channel.Url at each new connection or poll. An open stream keeps
                // its old address until it reconnects.
                ConfigService.Save(channels);

                MessageBox.Show(
                    "Settings are saved.\nRestart monitoring.",
                    "Station updated",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);


                if (channel.RowPanel != null)
                {
                    foreach (Control ctrl in channel.RowPanel.Controls)
                    {
                        if (ctrl is Label lbl && lbl.Left == (int)(100 * dpiScale))
                        {
                            lbl.Text = channel.Name;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts three independent loops for the channel on one new token. The Play button's pause
        /// and BtnDelete_Click stop them by cancelling that token.
        /// </summary>
        void StartMonitoring(ChannelInfo channel)
        {
            // An existing token that is not cancelled means the loops are already running, so no
            // second set is started.
            if (channel.MonitorToken != null)
            {
                if (!channel.MonitorToken.Token.IsCancellationRequested)
                    return;
            }
            channel.Monitoring = true;

            channel.MonitorToken =
                new CancellationTokenSource();

            if (channel.PlayButton != null)
                channel.PlayButton.Text = "⏸";

            // None of the three tasks is awaited. Each runs on its own, and exceptions stay inside
            // its reconnect loop.
            MonitorMetadataWithReconnect(channel,
                channel.MonitorToken.Token);

            MonitorAudioLevelWithReconnect(
                channel,
                channel.MonitorToken.Token);

            MonitorStreamWithReconnect(
                channel,
                channel.MonitorToken.Token);
        }

        /// <summary>
        /// Repeats MonitorMetadata until cancellation or Monitoring turns false. After a failure it
        /// waits, and each wait doubles the delay up to 60 s.
        /// </summary>
        async Task MonitorMetadataWithReconnect(ChannelInfo channel, CancellationToken token)
        {
            int reconnectAttempts = 0;
            int maxReconnectAttempts = 5;
            int reconnectDelaySeconds = 5;

            // Both conditions are checked: a pause cancels the token, and
            // MonitorStreamWithReconnect can end the loops by clearing Monitoring without
            // cancelling.
            while (!token.IsCancellationRequested && channel.Monitoring)
            {
                try
                {
                    // Reset counter before each attempt
                    reconnectAttempts = 0;

                    // Run the metadata monitor
                    await MonitorMetadata(channel, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    // Monitor failed, try to reconnect
                    reconnectAttempts++;

                    if (reconnectAttempts >= maxReconnectAttempts)
                        break;

                    // Wait before reconnecting
                    try
                    {
                        // Cancelling during the wait exits at once instead of finishing the delay.
                        // The delay keeps its grown value for later failures, for example 5, 10,
                        // 20, 40, 60, 60 seconds.
                        await Task.Delay(
                            reconnectDelaySeconds * 1000,
                            token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    // Exponential backoff
                    reconnectDelaySeconds = Math.Min(
                        reconnectDelaySeconds * 2,
                        60
                    );
                }
            }
        }

        /// <summary>
        /// The same reconnect and backoff pattern as the metadata loop, wrapped around
        /// MonitorAudioLevel.
        /// </summary>
        async Task MonitorAudioLevelWithReconnect(ChannelInfo channel, CancellationToken token)
        {
            int reconnectAttempts = 0;
            int maxReconnectAttempts = 5;
            int reconnectDelaySeconds = 5;

            while (!token.IsCancellationRequested && channel.Monitoring)
            {
                try
                {
                    reconnectAttempts = 0;
                    await MonitorAudioLevel(channel, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    reconnectAttempts++;

                    if (reconnectAttempts >= maxReconnectAttempts)
                        break;

                    // Wait before reconnecting
                    try
                    {
                        await Task.Delay(
                            reconnectDelaySeconds * 1000,
                            token
                        );
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    // Exponential backoff
                    reconnectDelaySeconds = Math.Min(
                        reconnectDelaySeconds * 2,
                        60
                    );
                }
            }
        }

        /// <summary>
        /// Reconnects the stream whenever MonitorStream throws, with backoff. A normal return,
        /// after a read timeout or a cancellation, goes straight back to the loop condition and
        /// reconnects without waiting.
        /// </summary>
        async Task MonitorStreamWithReconnect(ChannelInfo channel, CancellationToken token)
        {
            int reconnectAttempts = 0;
            int maxReconnectAttempts = 5;
            int reconnectDelaySeconds = 5;

            while (!token.IsCancellationRequested && channel.Monitoring)
            {
                try
                {
                    // MonitorStream rethrows a failed connect or read after showing the channel
                    // offline, so the next attempt waits out the backoff path below.
                    reconnectAttempts = 0;
                    // The channel counts as offline until MonitorStream gets a successful
                    // response.
                    channel.IsOnline = false;

                    // Try to connect and monitor
                    await MonitorStream(channel, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception)
                {
                    // Connection failed, try to reconnect
                    channel.IsOnline = false;

                    // BeginInvoke queues the status change on the form's UI thread instead of
                    // touching controls directly from this task.
                    BeginInvoke(new Action(() =>
                    {
                        UpdateChannelStatus(channel, false);
                    }));

                    reconnectAttempts++;

                    if (reconnectAttempts >= maxReconnectAttempts)
                    {
                        // Max attempts reached, stop monitoring
                        channel.Monitoring = false;

                        // Leaves the Play button showing "Play" once monitoring is given up.
                        BeginInvoke(new Action(() =>
                        {
                            UpdateChannelStatus(channel, false);
                            if (channel.PlayButton != null)
                                channel.PlayButton.Text = "Play";
                        }));

                        break;
                    }

                    // Wait before reconnecting (exponential backoff)
                    try
                    {
                        await Task.Delay(
                            reconnectDelaySeconds * 1000,
                            token
                        );
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }

                    // Increase delay (5s -> 10s -> 20s -> 40s -> 60s)
                    reconnectDelaySeconds = Math.Min(
                        reconnectDelaySeconds * 2,
                        60
                    );
                }
            }

            // Whatever way the loop ends, the channel is left offline and not monitoring. The
            // meters then go grey and the other two loops exit at their next check of Monitoring.
            channel.IsOnline = false;
            channel.Monitoring = false;
        }

        float DbToAmplitude(int db)
        {
            return (float)Math.Pow(10, db / 20.0);
        }

        /// <summary>
        /// Polls the song title and bitrate every 30 s while the channel is online and has
        /// ShowMusicTitles set. Failures are swallowed so that polling continues.
        /// </summary>
        async Task MonitorMetadata(
            ChannelInfo channel,
            CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // IsOnline comes from the stream loop. While it is false, no metadata request
                    // is made and the song label is cleared.
                    if (channel.IsOnline &&
                        channel.ShowMusicTitles)
                    {
                        var song = await MetadataService.GetCurrentSong(channel.Url);
                        channel.CurrentSong = song;

                        var bitrate =
                            await MetadataService.GetBitrate(
                                channel.Url);

                        channel.Bitrate = bitrate;

                        // The song is captured in the closure, while the bitrate is read again
                        // from the channel when the update runs. Empty values show blank and "No
                        // bitrate".
                        BeginInvoke(new Action(() =>
                        {
                            if (channel.SongLabel != null)
                            {
                                channel.SongLabel.Text =
                                    string.IsNullOrWhiteSpace(song)
                                        ? ""
                                        : song;
                            }

                            if (channel.BitrateLabel != null)
                            {
                                channel.BitrateLabel.Text =


                                    string.IsNullOrWhiteSpace(channel.Bitrate)
                                    ? "No bitrate"
                                    : channel.Bitrate;
                            }
                        }));
                    }
                    else
                    {
                        // Keeps a song title from lingering after the channel goes offline or
                        // titles are turned off.
                        BeginInvoke(new Action(() =>
                        {
                            if (channel.SongLabel != null)
                            {
                                channel.SongLabel.Text = "";
                            }
                        }));
                    }
                }
                catch { }

                try
                {
                    // A cancelled delay ends the loop and returns normally, so the wrapper exits
                    // through its loop condition.
                    await Task.Delay(30000, token);
                }
                catch
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Runs until the token is cancelled. The cancelled delay breaks the loop and the method
        /// returns without an exception.
        /// </summary>
        async Task MonitorAudioLevel(
            ChannelInfo channel,
            CancellationToken token)
        {

            while (!token.IsCancellationRequested)
            {
                try
                {
                    channel.AudioLevel =
                        DateTime.Now.Second;

                    await Task.Delay(1000, token);
                }
                catch
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Connects to the stream, raises online and offline alerts, and reads the body in chunks.
        /// A 30-second gap without data counts as a timeout. Connection and read failures are
        /// rethrown for the reconnect wrapper, while a timeout or a cancellation returns normally.
        /// </summary>
        async Task MonitorStream(
        ChannelInfo channel,
        CancellationToken token)
        {
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so the endless audio
                // body is read from the stream instead of being buffered.
                using (var response =
                    await httpClient.GetAsync(
                        channel.Url,
                        HttpCompletionOption.ResponseHeadersRead,
                        token))
                {
                    // A non-success status throws HttpRequestException, which goes to the handler
                    // below that sends the offline alert.
                    response.EnsureSuccessStatusCode();

                    // 🔔 SEND BACK ONLINE ALERT
                    if (channel.AlertSent)
                    {
                        try
                        {
                            // AlertSent still being true means an offline alert went out earlier,
                            // so the first successful connection after it sends the matching
                            // online alert.
                            await EmailService.SendOnlineAlert(
                                channel.Name);
                        }
                        catch (Exception)
                        {
                            // ignored
                        }
                    }

                    // Clearing the flag lets the next outage send a new offline alert.
                    channel.AlertSent = false;

                    channel.IsOnline = true;
                    channel.LastActivity = DateTime.Now;

                    // The channel is marked online as soon as the headers succeed, before any
                    // audio byte is read.
                    BeginInvoke(new Action(() =>
                    {
                        UpdateChannelStatus(channel, true);
                    }));
                    using (var stream =
                        await response.Content.ReadAsStreamAsync())
                    {
                        // Each read takes at most 8192 bytes. bytesRead says how much of the
                        // buffer is valid.
                        byte[] buffer = new byte[8192];

                        // Detect actual audio format
                        WaveFormat waveFormat;
                        try
                        {
                            // A separate MediaFoundationReader on the same URL is used only to
                            // learn the format, then disposed at the end of this block.
                            using var reader = new MediaFoundationReader(channel.Url);
                            waveFormat = reader.WaveFormat;
                        }
                        catch
                        {
                            // Fallback format of 44.1 kHz, 16-bit stereo when the format cannot be
                            // read.
                            waveFormat = new WaveFormat(44100, 16, 2);
                        }

                        // Created on the first read with the detector enabled, and kept across
                        // reads so its silence timing continues.
                        SilenceDetector silenceDetector = null;
                        // The 30-second timeout is linked with the monitoring token. Its
                        // cancellation can then be told apart from a pause by checking the
                        // monitoring token.
                        using (var timeoutCts = new CancellationTokenSource(
                            TimeSpan.FromSeconds(30)))
                        {
                            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, timeoutCts.Token))
                            {
                                // Only the monitoring token is checked here. A timeout leaves this
                                // loop through the break in the catch.
                                while (!token.IsCancellationRequested)
                                {
                                    // Settings are loaded again on every read, so turning the
                                    // silence detector on or off takes effect at the next chunk.
                                    var settings = SettingsService.Load();

                                    try
                                    {
                                        // The linked token cancels this read either when
                                        // monitoring stops or when 30 s pass without data.
                                        int bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, linkedCts.Token);
                                        channel.ActivityLevel = bytesRead;

                                        // ✅ Data received, reset the timeout
                                        timeoutCts.CancelAfter(TimeSpan.FromSeconds(30));

                                        // A zero-byte read means the server closed the stream.
                                        // ConfirmOffline is started without being awaited and
                                        // mails only if the channel is still offline ten seconds
                                        // later. The throw lets MonitorStreamWithReconnect connect
                                        // again after its backoff.
                                        if (bytesRead == 0)
                                        {
                                            channel.IsOnline = false;
                                            ConfirmOffline(channel);
                                            throw new IOException("The server closed the stream.");
                                        }

                                        // The detector sees each chunk exactly as read, with the
                                        // format detected above.
                                        if (settings.SilenceDetectorEnabled)
                                        {
                                            // Threshold and timeout are fixed when the detector is
                                            // created. Changed values apply only after the
                                            // detector is turned off and on again, which creates a
                                            // new one.
                                            if (silenceDetector == null)
                                            {
                                                silenceDetector = new SilenceDetector(
                                                    settings.SilenceThresholdDb,
                                                    settings.SilenceTimeoutSeconds
                                                );
                                                silenceDetector.SilenceStarted += () => OnSilenceDetected(channel);
                                                silenceDetector.SilenceEnded += () => OnSoundDetected(channel);
                                                silenceDetector.LevelChanged += (db) => OnLevelChanged(channel, db);
                                            }
                                            // Only the first bytesRead bytes are passed, because
                                            // the end of the buffer may hold data from an earlier
                                            // read.
                                            silenceDetector.ProcessAudioBuffer(buffer, bytesRead, waveFormat);
                                        }
                                        else
                                        {
                                            // Dropping the detector means a later re-enable starts
                                            // counting silence from scratch.
                                            silenceDetector = null;
                                        }
                                    }
                                  
                                    catch (OperationCanceledException)
                                        when (linkedCts.Token.IsCancellationRequested &&
                                              !token.IsCancellationRequested)
                                    {
                                        // ✅ Timeout on READ (not on connection)
                                        channel.IsOnline = false;
                                        // AlertSent keeps this path and ConfirmOffline from
                                        // mailing twice for the same outage.
                                        if (!channel.AlertSent)
                                        {
                                            EmailService.SendOfflineAlert(channel.Name);
                                            channel.AlertSent = true;
                                        }
                                        BeginInvoke(new Action(() => UpdateChannelStatus(channel, false)));
                                        // Leaving the loop returns normally from MonitorStream, so
                                        // the wrapper reconnects at once without backoff.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (HttpRequestException)
            {
                // Connection failed (no network, server down, etc.)
                if (!channel.AlertSent)
                {
                    // Covers both connection failures from GetAsync and the non-success status
                    // from EnsureSuccessStatusCode.
                    EmailService.SendOfflineAlert(channel.Name);
                    channel.AlertSent = true;
                }
                channel.IsOnline = false;

                BeginInvoke(new Action(() => UpdateChannelStatus(channel, false)));
                // The rethrow sends the failure to MonitorStreamWithReconnect's backoff.
                throw;
            }
            catch (OperationCanceledException)
            {
                // Monitoring was stopped
            }
            catch (Exception)
            {
                // Any other failure, such as the IOException for a closed stream, shows the
                // channel offline and rethrows for the backoff.
                channel.IsOnline = false;

                BeginInvoke(new Action(() => UpdateChannelStatus(channel, false)));
                throw;
            }
        }

        /// <summary>
        /// Raised by the silence detector. It marks the channel offline, which greys the meters,
        /// and mails an alert with a silence suffix. The whole lambda runs through BeginInvoke on
        /// the UI thread.
        /// </summary>
        private void OnSilenceDetected(ChannelInfo channel)
        {
            BeginInvoke(new Action(async () =>
            {
                channel.IsOnline = false;
                UpdateChannelStatus(channel, false);
                try
                {
                    await EmailService.SendOfflineAlert(channel.Name +
                        " (Silence Detected)");
                }
                catch (Exception)
                {
                    // ignored
                }
            }));
        }

        /// <summary>
        /// The counterpart of OnSilenceDetected: it marks the channel online and mails a
        /// sound-restored alert. Mail failures are swallowed so the status change still stands.
        /// </summary>
        private void OnSoundDetected(ChannelInfo channel)
        {
            BeginInvoke(new Action(async () =>
            {
                channel.IsOnline = true;
                UpdateChannelStatus(channel, true);
                try
                {
                    await EmailService.SendSoundRestoredAlert(
                        channel.Name);
                }
                catch (Exception)
                {
                    //ignored
                }
            }));
        }

        /// <summary>
        /// Waits 10 s after the server closes the stream and mails only if the channel has not come
        /// back online by then.
        /// </summary>
        async Task ConfirmOffline(ChannelInfo channel)
        {
            // The flag keeps repeated closes within the 10-second window from starting overlapping
            // confirmations.
            if (channel.OfflineConfirmationRunning)
                return;

            channel.OfflineConfirmationRunning = true;

            try
            {
                // The reconnect wrapper's backoff starts at 5 s, so a reconnect that succeeds
                // within 10 s sets IsOnline again and no mail is sent.
                await Task.Delay(10000);

                // Back online within the window: the finally block still clears the flag.
                if (channel.IsOnline)
                    return;

                if (!channel.AlertSent)
                {
                    await EmailService.SendOfflineAlert(channel.Name);
                    channel.AlertSent = true;
                }

                BeginInvoke(new Action(() =>
                {
                    UpdateChannelStatus(channel, false);
                }));
            }
            catch
            {
            }
            finally
            {
                // Cleared on every path, including a failed mail, so a later close can start a new
                // confirmation.
                channel.OfflineConfirmationRunning = false;
            }
        }

        /// <summary>
        /// Shows the detector's level with one decimal and colours it in three bands. For example,
        /// -30.0 dB is green, -50.0 is orange and -65.0 is red.
        /// </summary>
        private void OnLevelChanged(ChannelInfo channel,
            double db)
        {
            BeginInvoke(new Action(() =>
            {
                if (channel.LevelLabel != null)
                {
                    channel.LevelLabel.Text =
                        $"{db:F1} dB";

                    // The comparisons are strict, so exactly -60 dB is orange and exactly -40 dB
                    // is green.
                    if (db < -60)
                    {
                        channel.LevelLabel.ForeColor =
                            Color.Red;
                    }
                    else if (db < -40)
                    {
                        channel.LevelLabel.ForeColor =
                            Color.Orange;
                    }
                    else
                    {
                        channel.LevelLabel.ForeColor =
                            Color.DarkGreen;
                    }
                }
            }));
        }

        /// <summary>
        /// Toggles listening for a channel. Because only one shared player exists, starting one
        /// channel first stops any other.
        /// </summary>
        void BtnListen_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;

            ChannelInfo channel =
                (ChannelInfo)btn.Tag;

            // Only a channel whose Status reads "Online" can be played. Clicks on other channels
            // do nothing.
            if (channel.Status != "Online")
            {
                return;
            }
            // A second click on the channel already playing stops it and returns without starting
            // anything.
            if (currentListenChannel == channel)
            {
                audioOutput?.Stop();
                audioOutput?.Dispose();
                audioReader?.Dispose();

                audioOutput = null;
                audioReader = null;

                channel.Listening = false;

                if (channel.ListenButton != null)
                    channel.ListenButton.Text = "🔇";

                currentListenChannel = null;

                return;
            }

            // Stops the channel that currently holds the shared player and resets its button
            // before the player is replaced.
            if (currentListenChannel != null)
            {
                audioOutput?.Stop();
                audioOutput?.Dispose();
                audioReader?.Dispose();

                audioOutput = null;
                audioReader = null;

                currentListenChannel.Listening = false;

                if (currentListenChannel.ListenButton != null)
                    currentListenChannel.ListenButton.Text = "🔇";
            }

            try
            {
                // MediaFoundationReader opens the URL itself, separately from the monitoring
                // connection.
                audioReader = new MediaFoundationReader(channel.Url);

                var settings =
                    SettingsService.Load();

                // This catch covers only creating the output object. A failure in Init or Play
                // goes to the outer catch, which releases the reader and output, shows a message
                // and leaves the channel not listening.
                try
                {
                    // Use the selected audio device
                    audioOutput = new WaveOutEvent
                    {
                        DeviceNumber = settings.AudioDeviceNumber
                    };
                }
                catch
                {
                    // Fallback when the device is not available
                    audioOutput = new WaveOutEvent();
                }

                // Init and Play run after the device is chosen. Any failure in them leaves this
                // channel not listening.
                audioOutput.Init(audioReader);
                audioOutput.Play();
            }
            catch (Exception ex)
            {
                audioOutput?.Dispose();
                audioReader?.Dispose();

                audioOutput = null;
                audioReader = null;

                MessageBox.Show(
                    ex.Message,
                    "Playback Error");

                return;
            }

            // The listening state is set only after playback starts, so a failure above leaves the
            // button at 🔇.
            channel.Listening = true;

            if (channel.ListenButton != null)
                channel.ListenButton.Text = "🔊";

            currentListenChannel = channel;

        }

        /// <summary>
        /// Runs every 300 ms on the UI thread. The meters animate while a channel is online and
        /// stay grey while it is not.
        /// </summary>
        void ActivityTimer_Tick(object sender, EventArgs e)
        {
            foreach (ChannelInfo channel in channels)
            {
                if (channel.Meter1 == null ||
                    channel.Meter2 == null ||
                    channel.Meter3 == null)
                    continue;

                TimeSpan silence =
                    DateTime.Now - channel.LastActivity;

                // Only IsOnline decides the animation, as set by the stream loop and the silence
                // callbacks.
                if (channel.IsOnline)
                {
                    channel.AnimationFrame++;

                    // The frame cycles 0, 1, 2, 3 and back to 0, so one cycle takes four ticks, or
                    // 1.2 s.
                    if (channel.AnimationFrame > 3)
                        channel.AnimationFrame = 0;

                    channel.Meter1.BackColor = Color.DarkGreen;
                    channel.Meter2.BackColor = Color.LightGray;
                    channel.Meter3.BackColor = Color.LightGray;

                    // Lit blocks per frame are 1, 2, 3, then 2, so the meter rises and falls.
                    switch (channel.AnimationFrame)
                    {
                        case 0:
                            break;

                        case 1:
                            channel.Meter2.BackColor =
                                Color.DarkGreen;
                            break;

                        case 2:
                            channel.Meter2.BackColor =
                                Color.DarkGreen;
                            channel.Meter3.BackColor =
                                Color.DarkGreen;
                            break;

                        case 3:
                            channel.Meter2.BackColor =
                                Color.DarkGreen;
                            break;
                    }
                }
                else
                {
                    // Offline channels and paused channels, which BtnPlay_Click marks offline,
                    // show all blocks grey.
                    channel.Meter1.BackColor = Color.LightGray;
                    channel.Meter2.BackColor = Color.LightGray;
                    channel.Meter3.BackColor = Color.LightGray;
                }
            }
        }

        void btnAbout_Click(object sender, EventArgs e)
        {
            using (var form = new AboutMainForm())
                form.ShowDialog();
        }
    }
}
