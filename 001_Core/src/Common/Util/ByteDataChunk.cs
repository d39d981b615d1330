/*
 * Byte version of DataChunk. It adds a comparison of two chunks' contents and a copy of a chunk's
 * range into a new array.
 */
using static System.Buffer;

namespace Common.Util
{
    public class ByteDataChunk : DataChunk<byte>
    {
        public ByteDataChunk()
        {
        }

        public ByteDataChunk(byte[] bytes) : base(bytes, 0, bytes.Length)
        {
        }

        public ByteDataChunk(byte[] chunkBuffer, int beginOffset, int length) : base(chunkBuffer, beginOffset, length)
        {
        }

        public static bool IsByteDataChankEqals(ByteDataChunk dataChank1, ByteDataChunk dataChank2)
        {
            // Compares only the bytes inside each range. Equal content at different offsets or in
            // different buffers counts as equal.
            return IsBytesEquals(dataChank1.Buffer, dataChank1.BeginOffset, dataChank1.Length, dataChank2.Buffer, dataChank2.BeginOffset, dataChank2.Length);
        }

        public byte[] GetDataBytesCopy()
        {
            var bytes = new byte[Length];
            // The copy is exactly Length bytes, so later writes to the shared buffer do not reach
            // it.
            BlockCopy(Buffer, BeginOffset, bytes, 0, Length);
            return bytes;
        }

        private static bool IsBytesEquals(byte[] bytes1, int offset1, int count1, byte[] bytes2, int offset2, int count2)
        {
            // A null buffer, or a count running past its buffer's end, gives false instead of an
            // exception.
            if (bytes1 == null || bytes2 == null || count1 > bytes1.Length - offset1 || count2 > bytes2.Length - offset2)
            {
                return false;
            }

            if (count1 != count2)
            {
                return false;
            }

            for (int i = 0; i < count1; ++i)
            {
                if (bytes1[i + offset1] != bytes2[i + offset2])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
