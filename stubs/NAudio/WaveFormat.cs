// Stand-in for NAudio's wave format and stream types: only the members that the program and the
// other stand-ins call.
using System;
using System.IO;

namespace NAudio.Wave
{
    /// <summary>
    /// Holds a PCM format and a forward-only stream base for the readers.
    /// </summary>
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        public int SampleRate { get; }
        public int BitsPerSample { get; }
        public int Channels { get; }
        public int BlockAlign => Channels * BitsPerSample / 8;
        public int AverageBytesPerSecond => SampleRate * BlockAlign;
    }

    public interface IWaveProvider
    {
        WaveFormat WaveFormat { get; }

        int Read(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// A forward-only stream of samples in its WaveFormat.
    /// </summary>
    public abstract class WaveStream : Stream, IWaveProvider
    {
        public abstract WaveFormat WaveFormat { get; }

        public override bool CanRead => true;
        /// <summary>
        /// Unlike NAudio's WaveStream, which seeks, this one can't and throws on Length and
        /// Position.
        /// </summary>
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
