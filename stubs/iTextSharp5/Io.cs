// Stand-in for iTextSharp 5's iTextSharp.text.io (IRandomAccessSource, RandomAccessSourceFactory,
// RASInputStream, StreamUtil), which iTextSharp.LGPLv2.Core lacks. Sources are held in memory.
using System;
using System.IO;

namespace iTextSharp.text.io
{
    public interface IRandomAccessSource
    {
        long Length { get; }

        /// <summary>Copies up to len bytes from position; returns how many, or -1 past the end.</summary>
        int Get(long position, byte[] bytes, int off, int len);
    }

    internal class ArrayRandomAccessSource : IRandomAccessSource
    {
        private readonly byte[] array;

        public ArrayRandomAccessSource(byte[] array) { this.array = array; }

        public long Length => array.Length;

        public int Get(long position, byte[] bytes, int off, int len)
        {
            if (position >= array.Length)
                return -1;
            int n = (int)Math.Min(len, array.Length - position);
            Array.Copy(array, position, bytes, off, n);
            return n;
        }
    }

    public class RandomAccessSourceFactory
    {
        /// <summary>A source made of the (offset, length) pairs of ranges, one after another.</summary>
        public IRandomAccessSource CreateRanged(IRandomAccessSource source, long[] ranges)
        {
            MemoryStream ms = new MemoryStream();
            for (int i = 0; i < ranges.Length; i += 2)
                StreamUtil.CopyBytes(source, ranges[i], ranges[i + 1], ms);
            return new ArrayRandomAccessSource(ms.ToArray());
        }
    }

    /// <summary>A read-only stream over a source.</summary>
    public class RASInputStream : Stream
    {
        private readonly IRandomAccessSource source;
        private long position;

        public RASInputStream(IRandomAccessSource source) { this.source = source; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int n = source.Get(position, buffer, offset, count);
            if (n <= 0)
                return 0;
            position += n;
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => false;
        public override long Length => source.Length;
        public override long Position { get => position; set => position = value; }

        public override long Seek(long offset, SeekOrigin origin) =>
            position = (origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? position : Length) + offset;

        public override void Flush() { }
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }

    public static class StreamUtil
    {
        /// <summary>Writes length bytes of source, from start on, to outs.</summary>
        public static void CopyBytes(IRandomAccessSource source, long start, long length, Stream outs)
        {
            byte[] buf = new byte[8192];
            while (length > 0)
            {
                int n = source.Get(start, buf, 0, (int)Math.Min(buf.Length, length));
                if (n <= 0)
                    throw new EndOfStreamException();
                outs.Write(buf, 0, n);
                start += n;
                length -= n;
            }
        }
    }
}
