/*
 * One status snapshot for a channel, as raised by the stream monitor's OnStatusUpdated event.
 */
namespace StreamRecorders2
{
    public class ChannelStatusUpdate
    {
        public int ChannelId { get; set; }
        public bool IsOnline { get; set; }
        public string CurrentTitle { get; set; }
        public string CurrentArtist { get; set; }
        /// <summary>
        /// Decibels from -60 to 0 when set by the stream monitor.
        /// </summary>
        public double AudioLevel { get; set; }
        public int Bitrate { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
