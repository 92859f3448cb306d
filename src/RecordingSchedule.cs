/*
 * Holds an on/off flag and 84 boolean slots, all initially false.
 */
namespace StreamRecorders2
{
    public class RecordingSchedule
    {
        public bool Enabled { get; set; }

        public bool[] Slots { get; set; } =
            new bool[7 * 4 * 3];
    }
}
