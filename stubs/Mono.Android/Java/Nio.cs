// Stands in for Java.Nio.ByteBuffer of Mono.Android: a byte array with a position and a limit.
using System;

namespace Java.Nio
{
    public class Buffer : Java.Lang.Object
    {
        private int _position;
        private int _limit;

        internal Buffer(int capacity)
        {
            Capacity = capacity;
            _limit = capacity;
        }

        public int Capacity { get; }

        public int Position() => _position;

        public Buffer Position(int newPosition)
        {
            if (newPosition < 0 || newPosition > _limit) throw new Java.Lang.IllegalArgumentException("position " + newPosition);
            _position = newPosition;
            return this;
        }

        public int Limit() => _limit;

        public Buffer Limit(int newLimit)
        {
            if (newLimit < 0 || newLimit > Capacity) throw new Java.Lang.IllegalArgumentException("limit " + newLimit);
            _limit = newLimit;
            if (_position > newLimit) _position = newLimit;
            return this;
        }

        public int Remaining() => _limit - _position;

        public Buffer Clear()
        {
            _position = 0;
            _limit = Capacity;
            return this;
        }

        internal int Advance(int count)
        {
            if (count > Remaining()) throw new BufferOverflowException();
            var at = _position;
            _position += count;
            return at;
        }
    }

    public class BufferOverflowException : Java.Lang.RuntimeException
    {
        public BufferOverflowException() : base("buffer overflow")
        {
        }
    }

    public class ByteBuffer : Buffer
    {
        private readonly byte[] _array;
        private readonly int _offset;

        private ByteBuffer(byte[] array, int offset, int length) : base(length)
        {
            _array = array;
            _offset = offset;
        }

        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(new byte[capacity], 0, capacity);

        public static ByteBuffer Wrap(byte[] array) => new ByteBuffer(array, 0, array.Length);

        public static ByteBuffer Wrap(byte[] array, int offset, int length)
        {
            var buffer = new ByteBuffer(array, 0, array.Length);
            buffer.Limit(offset + length);
            buffer.Position(offset);
            return buffer;
        }

        /// <summary>The bytes from the start of the buffer; the wrapped array when there is one.</summary>
        internal byte[] Array() => _array;

        public new ByteBuffer Clear()
        {
            base.Clear();
            return this;
        }

        public ByteBuffer Put(byte value)
        {
            _array[_offset + Advance(1)] = value;
            return this;
        }

        public ByteBuffer Put(sbyte value) => Put(unchecked((byte)value));

        /// <summary>Writes at the index; the position stays.</summary>
        public ByteBuffer Put(int index, sbyte value)
        {
            // An index out of range throws IllegalArgumentException here, where Java throws
            // IndexOutOfBoundsException.
            if (index < 0 || index >= Limit()) throw new Java.Lang.IllegalArgumentException("index " + index);
            _array[_offset + index] = unchecked((byte)value);
            return this;
        }

        public ByteBuffer Put(byte[] src) => Put(src, 0, src.Length);

        public ByteBuffer Put(byte[] src, int offset, int length)
        {
            System.Array.Copy(src, offset, _array, _offset + Advance(length), length);
            return this;
        }

        public ByteBuffer Get(byte[] dst) => Get(dst, 0, dst.Length);

        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            // Java throws BufferUnderflowException here; this stub throws a plain
            // RuntimeException.
            if (length > Remaining()) throw new Java.Lang.RuntimeException("buffer underflow");
            System.Array.Copy(_array, _offset + Advance(length), dst, offset, length);
            return this;
        }

        /// <summary>
        /// Reading past the limit throws BufferOverflowException from Advance here, where Java
        /// throws BufferUnderflowException.
        /// </summary>
        public byte Get() => _array[_offset + Advance(1)];
    }
}
