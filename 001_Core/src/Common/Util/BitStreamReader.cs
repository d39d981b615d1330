namespace Common.Util
{
    /// <summary>
    /// Signigicant bits data stream reader.
    /// </summary>
    /// <remarks>
    /// This reader is used to parse significant H.264 params.
    /// </remarks>
    public class BitStreamReader
    {
        /// <summary>
        /// Read position counted in bits from the start of the array, not in bytes.
        /// </summary>
        private int _curPos;
        private readonly byte[] _bytes;

        /// <summary>
        /// Create reader.
        /// </summary>
        /// <param name="bytes"></param>
        public BitStreamReader(byte[] bytes)
        {
            _bytes = bytes;
            _curPos = 0;
        }

        /// <summary>
        /// Read 1 bit and shift reading position.
        /// </summary>
        public int ReadU1()
        {
            int bytePos = _curPos / 8;
            // Bits are read from the most significant bit down: position 0 is bit 7 of byte 0, and
            // position 9 is bit 6 of byte 1.
            int bitNum = 7 - _curPos % 8;
            // Reading past the end of the array throws IndexOutOfRangeException; there is no bound
            // check.
            int bit = (_bytes[bytePos] >> bitNum) & 1;
            ++_curPos;
            return bit;
        }

        /// <summary>
        /// Read <tt>n</tt> bits as unsigned integer and shift reading position.
        /// </summary>
        /// <param name="n">Bits count to read.</param>
        public int ReadUn(int n)
        {
            int ui = 0;
            for (; n > 0; --n)
            {
                // The first bit read becomes the most significant bit. Bits 1,0,1 give 5. With n
                // above 31 the upper bits shift out of the int.
                ui <<= 1;
                int bit = ReadU1();
                ui |= bit;
            }
            return ui;
        }

        /// <summary>
        /// Read byte and shift reading position.
        /// </summary>
        public int ReadU8()
        {
            return ReadUn(8);
        }

        // Golomb decode variable-length encoded
        /// <summary>
        /// Read UE variable-length encoded data.
        /// </summary>
        public int ReadUe()
        {
            int leadingZBits;
            // Counts leading zero bits up to 32. The terminating 1 bit is also consumed by this
            // condition.
            for (leadingZBits = 0; ReadU1() == 0 && leadingZBits < 32; ++leadingZBits)
                ;
            int val = 0;
            if (leadingZBits > 0)
            {
                long suf = ReadUn(leadingZBits);
                // Exp-Golomb value 2^zeros - 1 + suffix. For bits 00111: 2 zeros and suffix 3 give
                // 3 + 3 = 6.
                val = (int)((1 << leadingZBits) - 1 + suf);
            }
            return val;
        }

        /// <summary>
        /// Read SE variable-length encoded data.
        /// </summary>
        public int ReadSe()
        {
            int ue = ReadUe();
            // sign is +1 for an odd ue and -1 for an even ue.
            int sign = ((ue & 1) << 1) - 1;
            // Maps ue 0,1,2,3,4 to 0,1,-1,2,-2.
            ue = ((ue >> 1) + (ue & 1)) * sign;
            return ue;
        }
    }
}
