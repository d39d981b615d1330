/*
 * Keeps a source stream and a growable byte window over it: UpdateBuffer makes room through
 * CheckAndResize, appends the bytes Read returns after dataSize, then sets tailSize to the unread
 * bytes past currentPos and adds to the running fullCount. GetNextData is virtual and returns null
 * here.
 */
using System;
using System.IO;
namespace Core.Helpers.Parsers
{
    internal class GeneralParser
    {
        protected Stream stream;
        protected byte[] buffer;
        protected int buffSize = 131072;
        protected const int MaxBuffSize = 2097152;
        protected int MinReceivedBytes;
        
        protected const int maxRead = 51200;

        protected int dataSize;
        protected int tailSize;
        protected int currentPos;
        protected long fullCount;

        public GeneralParser(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[buffSize];
            currentPos = 0;
            dataSize = 0;
            tailSize = 0;
        }

        public int UpdateBuffer(int portion)
        {
            CheckAndResize(portion);

            // Read can return fewer than portion bytes, or 0 at stream end, and only the returned
            // count is added.
            var r = stream.Read(buffer, dataSize, portion);
            dataSize += r;
            tailSize = dataSize - currentPos;
            fullCount += r;
            return r;
        }

        public void CheckAndResize(int portion)
        {
            // Grows in steps of portion until at least portion bytes are free; e.g. with buffSize
            // 131072, dataSize 100000 and portion 51200, only 31072 bytes are free, so one step
            // gives 182272.
            while (buffSize - dataSize < portion)
            {
                // The limit is checked before each step, so the last growth can end above
                // MaxBuffSize.
                if (buffSize > MaxBuffSize)
                {
                    throw new IOException("Превышен размер буфера " + buffSize + " (размер окна увеличен слишком)");
                }
                Array.Resize(ref buffer, buffSize + portion);
                buffSize += portion;
            }
        }

        public void CheckAndResize(ref byte[] buff, ref int _buffSize, int _dataSize, int portion)
        {
            // Same growth rule as the overload above, applied to a caller-owned buffer and size
            // that are updated through ref.
            while (_buffSize - _dataSize < portion)
            {
                if (_buffSize > MaxBuffSize)
                {
                    throw new IOException("Превышен размер буфера " + _buffSize + " (размер окна увеличен слишком)");
                }
                Array.Resize(ref buff, _buffSize + portion);
                _buffSize += portion;
            }
        }

        public virtual byte[] GetNextData()
        {
            return null;
        }
    }
}
