/*
 * Pairs a day and a slot index with an enabled flag.
 */
namespace StreamRecorders2
{
    public class ScheduleCell
    {
        public int Day { get; set; }
        public int Slot { get; set; }
        public bool Enabled { get; set; }
    }
}
