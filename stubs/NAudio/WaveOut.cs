// Stand-in for NAudio's WaveOut and WaveOutEvent, which play through Windows' winmm.dll: two
// output devices, device N playing in real time into audio-out/device-N.wav beside the program.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace NAudio.Wave
{
    public struct WaveOutCapabilities
    {
        public string ProductName { get; internal set; }
    }

    public static class WaveOut
    {
        public static int DeviceCount => 2;

        public static WaveOutCapabilities GetCapabilities(int devNumber)
        {
            if (devNumber < 0 || devNumber >= DeviceCount)
                throw new ArgumentOutOfRangeException(nameof(devNumber));
            return new WaveOutCapabilities { ProductName = $"Stand-in output {devNumber} (audio-out/device-{devNumber}.wav)" };
        }
    }

    public class WaveOutEvent : IDisposable
    {
        private IWaveProvider? provider;
        private Thread? playback;
        private volatile bool playing;

        /// <summary>
        /// -1, the default, is the system's default device, here device 0.
        /// </summary>
        public int DeviceNumber { get; set; } = -1;

        public void Init(IWaveProvider waveProvider)
        {
            if (DeviceNumber >= WaveOut.DeviceCount)
                throw new InvalidOperationException($"No output device {DeviceNumber}");
            provider = waveProvider;
        }

        public void Play()
        {
            if (provider == null)
                throw new InvalidOperationException("Init must be called before Play");
            if (playing)
                return;
            playing = true;
            string path = Path.Combine(
                AppDomain.CurrentDomain.BaseDirectory,
                "audio-out",
                $"device-{Math.Max(DeviceNumber, 0)}.wav");
            playback = new Thread(() => PlayInto(path)) { IsBackground = true };
            playback.Start();
        }

        /// <summary>
        /// Writes a tenth of a second at a time, no faster than real time; the header gets its
        /// sizes when playback ends.
        /// </summary>
        private void PlayInto(string path)
        {
            WaveFormat format = provider!.WaveFormat;
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            using var file = new BinaryWriter(File.Create(path));
            WriteHeader(file, format, 0);
            byte[] buffer = new byte[Math.Max(format.AverageBytesPerSecond / 10 / format.BlockAlign, 1) * format.BlockAlign];
            var clock = Stopwatch.StartNew();
            long written = 0;
            try
            {
                while (playing)
                {
                    int read = provider.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                        break;
                    file.Write(buffer, 0, read);
                    written += read;
                    long ahead = written * 1000 / format.AverageBytesPerSecond - clock.ElapsedMilliseconds;
                    if (ahead > 0)
                        Thread.Sleep((int)ahead);
                }
            }
            catch (Exception)
            {
                // A source that fails or is closed ends playback, as a device's would.
            }
            finally
            {
                file.Seek(0, SeekOrigin.Begin);
                WriteHeader(file, format, written);
            }
        }

        private static void WriteHeader(BinaryWriter file, WaveFormat format, long dataBytes)
        {
            file.Write(Encoding.ASCII.GetBytes("RIFF"));
            file.Write((int)(36 + dataBytes));
            file.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            file.Write(16);
            file.Write((short)1);
            file.Write((short)format.Channels);
            file.Write(format.SampleRate);
            file.Write(format.AverageBytesPerSecond);
            file.Write((short)format.BlockAlign);
            file.Write((short)format.BitsPerSample);
            file.Write(Encoding.ASCII.GetBytes("data"));
            file.Write((int)dataBytes);
        }

        /// <summary>
        /// Waits up to a second for the file to be completed; a source still blocked by then is
        /// ended by its own Dispose.
        /// </summary>
        public void Stop()
        {
            playing = false;
            playback?.Join(1000);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
