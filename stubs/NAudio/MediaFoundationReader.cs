// Stand-in for NAudio's MediaFoundationReader, which needs Windows' Media Foundation (mfplat.dll):
// hands the address to Debian's ffmpeg, which decodes it to 16-bit PCM WAV on a pipe.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace NAudio.Wave
{
    public class MediaFoundationReader : WaveStream
    {
        private readonly Process ffmpeg;
        private readonly Stream pcm;
        private readonly WaveFormat waveFormat = null!;

        /// <summary>
        /// Returns once ffmpeg has written the WAV header, having probed no more than 32 KB of the
        /// stream; throws when ffmpeg can't open the address, as Media Foundation does.
        /// </summary>
        public MediaFoundationReader(string url)
        {
            ffmpeg = Process.Start(new ProcessStartInfo(
                "ffmpeg",
                $"-nostdin -loglevel error -probesize 32768 -i \"{url}\" -vn -map_metadata -1 -f wav -acodec pcm_s16le -")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            })!;

            var errors = new StringBuilder();
            ffmpeg.ErrorDataReceived += (sender, e) =>
            {
                lock (errors)
                    errors.AppendLine(e.Data);
            };
            ffmpeg.BeginErrorReadLine();
            pcm = ffmpeg.StandardOutput.BaseStream;

            try
            {
                var header = new BinaryReader(pcm);
                if (!Encoding.ASCII.GetString(header.ReadBytes(12)).StartsWith("RIFF"))
                    throw new EndOfStreamException();

                // The chunks before the samples: fmt gives the format, others are skipped.
                while (true)
                {
                    string id = Encoding.ASCII.GetString(header.ReadBytes(4));
                    int size = header.ReadInt32();
                    if (id == "data")
                        break;
                    byte[] chunk = header.ReadBytes(size);
                    if (id == "fmt ")
                        waveFormat = new WaveFormat(
                            BitConverter.ToInt32(chunk, 4),
                            BitConverter.ToInt16(chunk, 14),
                            BitConverter.ToInt16(chunk, 2));
                }
            }
            catch (EndOfStreamException)
            {
                ffmpeg.WaitForExit();
                Dispose();
                lock (errors)
                    throw new IOException($"Can't open {url}: {errors.ToString().Trim()}");
            }
        }

        public override WaveFormat WaveFormat => waveFormat;

        /// <summary>
        /// Blocks until count bytes are decoded; fewer only at the end of the stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = pcm.Read(buffer, offset + total, count - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!ffmpeg.HasExited)
                    ffmpeg.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            base.Dispose(disposing);
        }
    }
}
