/*
 * Starts the monitor on three channels at once (a local station sending metadata, a loopback port
 * with nothing listening, and a station stopped during the test) and gathers every status update
 * in a concurrent queue, as the event can fire off the test thread. It checks the title, artist,
 * bitrate and level reported for the flowing channel. It checks for one offline report for each
 * failed or ended channel. After Stop, it checks that the station's connections close and no
 * update follows.
 */
using System.Collections.Concurrent;

namespace StreamRecorders2.Tests
{
    public class PersistentStreamMonitorTests : ProgramTest
    {
        [Fact]
        public void ReportsAFlowingStreamOnlineAndAFailedOrEndedOneOfflineOnceUntilStopped()
        {
            // Audio bytes that read like metadata, at an interval other than the usual 8192 and
            // shorter than a read: a title from them is audio taken for metadata.
            byte[] wav = Station.Wav(44100, (1, 0.5));
            byte[] text = System.Text.Encoding.ASCII.GetBytes("StreamTitle='In the audio';");
            // Starts after the 44-byte WAV header, so only the samples carry the repeated title
            // text.
            for (int i = 44; i < wav.Length; i++)
                wav[i] = text[(i - 44) % text.Length];
            Station station = NewStation(wav);
            station.Title = "Singer - Hit";
            station.MetaInt = 3000;
            Station ending = NewStation();
            var updates = new ConcurrentQueue<ChannelStatusUpdate>();
            var monitor = Own(new PersistentStreamMonitor());
            monitor.OnStatusUpdated += updates.Enqueue;

            monitor.StartMonitoring(new List<Channel>
            {
                new Channel { Id = 1, Name = "Up", StreamUrl = station.Url },
                new Channel { Id = 2, Name = "Down", StreamUrl = "http://127.0.0.1:1/" },
                new Channel { Id = 3, Name = "Ending", StreamUrl = ending.Url }
            });

            Ui.WaitUntil(() => updates.Any(u => u.ChannelId == 1 && u.CurrentTitle == "Singer - Hit"));
            ChannelStatusUpdate online = updates.Last(u => u.ChannelId == 1);
            Assert.True(online.IsOnline);
            Assert.Equal("Testing", online.CurrentArtist);
            // The station sends its byte rate as icy-br in kbit/s: 44100 samples of 2 bytes give
            // 88200 bytes/s, and 88200 * 8 / 1000 = 705.
            Assert.Equal(705, online.Bitrate);
            Assert.InRange(online.AudioLevel, -60, 0);
            Assert.False(updates.Single(u => u.ChannelId == 2).IsOnline);

            Ui.WaitUntil(() => updates.Any(u => u.ChannelId == 3 && u.IsOnline));
            ending.Stop();
            Ui.WaitUntil(() => updates.Any(u => u.ChannelId == 3 && !u.IsOnline), 10, "offline when the stream ends");
            // Gives the monitor a second in which a repeated offline report would show up.
            Thread.Sleep(1000);
            Assert.Single(updates, u => u.ChannelId == 3 && !u.IsOnline);
            Assert.All(updates.Where(u => u.ChannelId == 1), u => Assert.Contains(u.CurrentTitle, new[] { "", "Singer - Hit" }));

            monitor.Stop();
            Ui.WaitUntil(() => station.Open == 0);
            int count = updates.Count;
            Thread.Sleep(1000);
            Assert.Equal(count, updates.Count);
        }
    }
}
