using System.Collections.Concurrent;

namespace StreamRecorders2.Tests
{
    public class PersistentStreamMonitorTests : ProgramTest
    {
        [Fact]
        public void ReportsAFlowingStreamOnlineAndAFailedOneOfflineOnceUntilStopped()
        {
            Station station = NewStation();
            station.Title = "Singer - Hit";
            var updates = new ConcurrentQueue<ChannelStatusUpdate>();
            var monitor = Own(new PersistentStreamMonitor());
            monitor.OnStatusUpdated += updates.Enqueue;

            monitor.StartMonitoring(new List<Channel>
            {
                new Channel { Id = 1, Name = "Up", StreamUrl = station.Url },
                new Channel { Id = 2, Name = "Down", StreamUrl = "http://127.0.0.1:1/" }
            });

            Ui.WaitUntil(() => updates.Any(u => u.ChannelId == 1 && u.CurrentTitle == "Singer - Hit"));
            ChannelStatusUpdate online = updates.Last(u => u.ChannelId == 1);
            Assert.True(online.IsOnline);
            Assert.Equal("Testing", online.CurrentArtist);
            Assert.Equal(705, online.Bitrate);
            Assert.InRange(online.AudioLevel, -60, 0);
            Assert.False(updates.Single(u => u.ChannelId == 2).IsOnline);

            monitor.Stop();
            Ui.WaitUntil(() => station.Open == 0);
            int count = updates.Count;
            Thread.Sleep(1000);
            Assert.Equal(count, updates.Count);
        }
    }
}
