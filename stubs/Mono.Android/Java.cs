// Stand-in for the Java interop types of Mono.Android (Java.Lang, Java.Nio) that the Droid code uses.
using System;

namespace Java.Lang
{
    /// <summary>Base of every Java-side object.</summary>
    public class Object
    {
    }

    /// <summary>A Java exception; in Xamarin it is a .NET exception.</summary>
    public class Throwable : Exception
    {
        public Throwable(string message, Exception inner = null) : base(message, inner)
        {
        }

        public static Throwable FromException(Exception e) => e as Throwable ?? new Throwable(e?.Message, e);
    }
}

namespace Java.Nio
{
    /// <summary>A buffer with a position and a limit, as java.nio.Buffer.</summary>
    public abstract class Buffer : Java.Lang.Object
    {
        public int Position { get; protected set; }

        public int Limit { get; protected set; }

        public int Remaining() => Limit - Position;

        public Buffer Rewind()
        {
            Position = 0;
            return this;
        }
    }

    public class ByteBuffer : Buffer
    {
        private readonly byte[] _bytes;

        private ByteBuffer(int capacity)
        {
            _bytes = new byte[capacity];
            Limit = capacity;
        }

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(capacity);

        /// <summary>Relative bulk put: writes at the position and advances it.</summary>
        public ByteBuffer Put(byte[] src, int offset, int length)
        {
            if (length > Remaining())
                throw new InvalidOperationException("BufferOverflowException");
            Array.Copy(src, offset, _bytes, Position, length);
            Position += length;
            return this;
        }

        /// <summary>Relative bulk get: reads from the position and advances it.</summary>
        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            if (length > Remaining())
                throw new InvalidOperationException("BufferUnderflowException");
            Array.Copy(_bytes, Position, dst, offset, length);
            Position += length;
            return this;
        }
    }
}
