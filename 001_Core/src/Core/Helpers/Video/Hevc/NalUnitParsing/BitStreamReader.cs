namespace Core.Helpers.Video.Hevc.NalUnitParsing
{
    /// <summary>
    /// Reads an H.265 RBSP bit by bit from Bytes starting at Offset; BitPosition counts bits from
    /// that start.
    /// </summary>
    internal class BitStreamReader
    {
        private const int BitsPerByte = 8;
        
        public BitStreamReader(byte[] bytes, int offset, int count)
        {
            Bytes = bytes;
            Offset = offset;
            Count = count;
        }

        public int Offset { get; set; }
        public byte[] Bytes { get; set; }
        public int Count { get; set; }
        public int BitPosition { get; set; }


        /// <summary>
        /// read the u(1) value from the bit stream.
        /// </summary>
        public int ReadU1()
        {
            int byteOffsetFromStart = BitPosition / BitsPerByte;
            // Reading past Count returns -1 instead of throwing; callers pass -1 upward as the
            // end-of-data marker.
            if (byteOffsetFromStart >= Count)
                return -1;

            byteOffsetFromStart = VideoBitReaderStrategy.SkipEmulationPreventionByte(this, byteOffsetFromStart);
            // Bits are read most significant first: position 0 is bit 7 of the first byte.
            int indexFromRightSide = BitsPerByte - 1 - (BitPosition % BitsPerByte);
            int result = (Bytes[Offset + byteOffsetFromStart] >> indexFromRightSide) & 0x1;
            BitPosition++;
            return result;
        }

        /// <summary>
        /// read the u(n) value from the bit stream.
        /// </summary>
        public int ReadUn(int n)
        {
            int result = 0;
            for (; n > 0; --n)
            {
                // Builds the value most significant bit first: bits 1, 0, 1 give 5.
                result <<= 1;
                int next = ReadU1();
                if (next == -1)
                    return -1;
                result += next;
            }
            return result;
        }

        /// <summary>
        /// Reads the u(8) value from the current position.
        /// </summary>
        public int ReadU8()
        {
            return ReadUn(8);
        }
    
    
        /// <summary>
        /// Read 1 Exponential Golomb Encoded number
        /// </summary>
        public int ReadUe()
        {
            int leadingZeros = 0;
            // Counts at most 31 leading zeros so the result fits an int.
            for (; leadingZeros < 31; leadingZeros++)
            {
                int readBit = ReadU1();
                if (readBit == -1)
                    return -1;

                if (readBit != 0)
                    break;
            }

            if (leadingZeros > 0)
            {
                long readValue = ReadUn(leadingZeros);
                if (readValue == -1)
                    return -1;

                // The code is 2^zeros - 1 plus the suffix: bits 00101 have two zeros and suffix
                // 01, so 3 + 1 = 4.
                return (int) ((1 << leadingZeros) - 1 + readValue);
            }

            return 0;
        }

        /// <summary>
        /// Read 1 Signed Exponential Golomb Number (<see cref="ReadUe"/>)
        /// </summary>
        public int ReadSe()
        {
            int readValue = ReadUe();
            if (readValue == -1)
                return -1;

            // Odd codes map to positive and even to negative: 1 gives 1, 2 gives -1, 3 gives 2, 4
            // gives -2.
            int sign = ((readValue & 0x1) << 1) - 1;
            readValue = ((readValue >> 1) + (readValue & 0x1)) * sign;
            return readValue;
        }

        /// <summary>
        /// Reads the u(n) value from the current position as UInt32.
        /// </summary>
        public uint ReadUUn(int n)
        {
            return (uint) ReadUn(n);
        }

        /// <summary>
        /// Move to next byte.
        /// </summary>
        public void MoveToNextByte()
        {
            // Always moves forward, even when already aligned: bit 16 goes to 24, bit 13 goes to
            // 16.
            BitPosition = BitPosition / BitsPerByte * BitsPerByte + BitsPerByte;
        }

        /// <summary>
        /// Check whether current position is byte aligned or not.
        /// </summary>
        public bool ByteAligned()
        {
            return BitPosition % BitsPerByte == 0;
        }
    }
}
