/*
 * Turns incoming audio buffers into a level in dBFS and raises events when that level stays below
 * a threshold for a set time and when it rises again. ProcessAudioBuffer is called once per
 * buffer. It computes the RMS, converts it to decibels, reports it through LevelChanged and then
 * advances a two-state machine held in the silence start time and the silent flag. Reset clears
 * that state.
 */
using System;
using NAudio.Wave;

namespace StreamRecorders2
{
    public class SilenceDetector
    {
        private DateTime? _silenceStartTime;
        private bool _isCurrentlySilent;

        public double SilenceThresholdDb { get; set; }
        public TimeSpan SilenceDuration { get; set; }
        public double CurrentDb { get; private set; }
        public bool IsSilent => _isCurrentlySilent;

        public event Action? SilenceStarted;
        public event Action? SilenceEnded;
        public event Action<double>? LevelChanged;

        public SilenceDetector(double silenceThresholdDb = -8.0, double durationSeconds = 3.0)
        {
            SilenceThresholdDb = silenceThresholdDb;
            SilenceDuration = TimeSpan.FromSeconds(durationSeconds);
        }

        public void ProcessAudioBuffer(byte[] buffer, int bytesRecorded, WaveFormat waveFormat)
        {
            if (bytesRecorded == 0 || waveFormat == null) return;

            double rmsSample = CalculateRMS(buffer, bytesRecorded, waveFormat);
            
            // Full-scale samples give an RMS of 1 and 0 dB. An RMS of 0.5 gives about -6.02 dB and
            // an RMS of 0.1 gives -20 dB. Zero RMS maps to a floor of -96 instead of negative
            // infinity.
            double db = rmsSample > 0 
                ? 20 * Math.Log10(rmsSample)
                : -96;

            if (double.IsNaN(db) || double.IsInfinity(db))
                db = -96;

            CurrentDb = db;
            LevelChanged?.Invoke(db);

            if (db < SilenceThresholdDb)
            {
                // The first quiet buffer only records the start time, so SilenceStarted can fire
                // no earlier than a later buffer that arrives at least SilenceDuration afterwards.
                // The flag makes it fire once per quiet stretch.
                if (!_silenceStartTime.HasValue)
                {
                    _silenceStartTime = DateTime.UtcNow;
                }
                else
                {
                    var silenceDuration = DateTime.UtcNow - _silenceStartTime.Value;
                    if (!_isCurrentlySilent && silenceDuration >= SilenceDuration)
                    {
                        _isCurrentlySilent = true;
                        SilenceStarted?.Invoke();
                    }
                }
            }
            else
            {
                _silenceStartTime = null;
                if (_isCurrentlySilent)
                {
                    _isCurrentlySilent = false;
                    SilenceEnded?.Invoke();
                }
            }
        }

        private double CalculateRMS(byte[] buffer, int bytesRecorded, WaveFormat waveFormat)
        {
            double sum = 0;
            int sampleCount = 0;
            // Stepping by a whole frame reads only the first channel of each frame. For 16-bit
            // stereo, bytesPerFrame is 4 and only the left sample is read. 32-bit data is read as
            // IEEE float, and 16-bit data as signed PCM scaled to roughly -1..1.
            int bytesPerSample = waveFormat.BitsPerSample / 8;
            int bytesPerFrame = bytesPerSample * waveFormat.Channels;

            if (waveFormat.BitsPerSample == 32)
            {
                for (int index = 0; index < bytesRecorded; index += bytesPerFrame)
                {
                    if (index + 4 > buffer.Length) break;
                    float sampleValue = BitConverter.ToSingle(buffer, index);
                    sum += sampleValue * sampleValue;
                    sampleCount++;
                }
            }
            else if (waveFormat.BitsPerSample == 16)
            {
                for (int index = 0; index < bytesRecorded; index += bytesPerFrame)
                {
                    if (index + 2 > buffer.Length) break;
                    double sampleValue = BitConverter.ToInt16(buffer, index) / 32768.0;
                    sum += sampleValue * sampleValue;
                    sampleCount++;
                }
            }

            // Other bit depths add no samples, so the RMS is 0, the level becomes -96 dB and the
            // buffer counts as silent.
            return sampleCount > 0 ? Math.Sqrt(sum / sampleCount) : 0;
        }

        public void Reset()
        {
            _silenceStartTime = null;
            _isCurrentlySilent = false;
            CurrentDb = -96;
        }
    }
}
