/*
 * Wraps a SilenceDetector built from the two constructor values and exposes it read-only, so it
 * cannot be replaced after construction.
 */
namespace StreamRecorders2
{
    public class AudioAnalyzer
    {
        public SilenceDetector SilenceDetector { get; }

        public AudioAnalyzer(
            double silenceDb,
            double silenceSeconds)
        {
            SilenceDetector =
                new SilenceDetector(
                    silenceDb,
                    silenceSeconds);
        }
    }
}
