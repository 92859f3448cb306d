/*
 * Holds a channel's numeric id, display name and stream address.
 */
namespace StreamRecorders2
{
    public class Channel
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string StreamUrl { get; set; }
    }
}
