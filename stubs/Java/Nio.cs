// Stand-in for Mono.Android's Java.Nio.ByteBuffer: a byte array with a read position.
using System;

namespace Java.Nio
{
    public sealed class ByteBuffer : Java.Lang.Object
    {
        readonly byte[] array;
        int position;

        ByteBuffer(byte[] array) { this.array = array; }

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array);

        public int Remaining() => array.Length - position;

        /// <summary>Copies the next dst.Length bytes into dst and moves past them.</summary>
        public ByteBuffer Get(byte[] dst)
        {
            if (dst.Length > Remaining())
                throw new BufferUnderflowException();
            Array.Copy(array, position, dst, 0, dst.Length);
            position += dst.Length;
            return this;
        }
    }

    public class BufferUnderflowException : Java.Lang.RuntimeException
    {
        public BufferUnderflowException() : base(null) { }
    }
}
