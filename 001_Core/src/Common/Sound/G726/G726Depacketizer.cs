/*
 * Splits a packed G.726 block into eight codewords of 2, 3, 4 or 5 bits for bitrates 16000, 24000,
 * 32000 and 40000, reading 2, 3, 4 or 5 bytes from offset. The two methods differ only in bit
 * order: the big-endian one takes the first codeword from the most significant bits of the first
 * byte, the little-endian one from the least significant bits. Each returns a new eight-byte array
 * whose values fit the codeword width, ready for G726SampleDecoder. Any other bitrate yields eight
 * zeros.
 */
using System;

namespace Common.Sound.G726
{
    public class G726Depacketizer
    {
        /// <summary>
        /// Если данные пришли от сервера JALRELIX, то они закодированы с прямым порядком следования.
        /// </summary>
        public static void UnpackCodewordBigEndian(byte[] inCode, int offset, int bitrate, out byte[] outCode)
        {
            // Only null and an offset past the array end are rejected here; the caller must still
            // supply offset plus 2 to 5 bytes for the chosen bitrate, otherwise indexing throws
            // IndexOutOfRangeException.
            if (inCode == null)
                throw new ArgumentNullException("inCode");
            if (offset > inCode.Length)
                throw new ArgumentOutOfRangeException("offset");

            outCode = new byte[8];

            switch (bitrate)
            {
                case 16000:
                    // Four 2-bit codewords per byte, highest pair first: byte 0x1B (00 01 10 11)
                    // yields 0, 1, 2, 3.
                    outCode[0] = (byte) ((inCode[offset+0] >> 6) & 3);
                    outCode[1] = (byte) ((inCode[offset+0] >> 4) & 3);
                    outCode[2] = (byte) ((inCode[offset+0] >> 2) & 3);
                    outCode[3] = (byte) ((inCode[offset+0] >> 0) & 3);
                    outCode[4] = (byte) ((inCode[offset+1] >> 6) & 3);
                    outCode[5] = (byte) ((inCode[offset+1] >> 4) & 3);
                    outCode[6] = (byte) ((inCode[offset+1] >> 2) & 3);
                    outCode[7] = (byte) ((inCode[offset+1] >> 0) & 3);
                    break;
                case 24000:
                    outCode[0] = (byte)((inCode[offset+0] >> 5) & 7);
                    outCode[1] = (byte)((inCode[offset+0] >> 2) & 7);
                    // The third codeword spans two bytes: the first byte's low two bits give its
                    // top bits and the second byte's top bit gives its lowest. For example, bytes
                    // 0xB9, 0x80 give codewords 5, 6 and 3.
                    outCode[2] = (byte)(((inCode[offset+0] << 1) & 7) | (inCode[offset+1] >> 7));// остался 1 бит -> склейка
                    outCode[3] = (byte)((inCode[offset+1] >> 4) & 7);
                    outCode[4] = (byte)((inCode[offset+1] >> 1) & 7);
                    outCode[5] = (byte)(((inCode[offset+1] << 2) & 7) | (inCode[offset+2] >> 6));
                    outCode[6] = (byte)((inCode[offset+2] >> 3) & 7);
                    outCode[7] = (byte)((inCode[offset+2] >> 0) & 7);
                    break;
                case 32000:
                    // Two 4-bit codewords per byte, high nibble first: 0x3C yields 3 then 12.
                    outCode[0] = (byte)((inCode[offset+0] >> 4) & 15);
                    outCode[1] = (byte)((inCode[offset+0] >> 0) & 15);
                    outCode[2] = (byte)((inCode[offset+1] >> 4) & 15);
                    outCode[3] = (byte)((inCode[offset+1] >> 0) & 15);
                    outCode[4] = (byte)((inCode[offset+2] >> 4) & 15);
                    outCode[5] = (byte)((inCode[offset+2] >> 0) & 15);
                    outCode[6] = (byte)((inCode[offset+3] >> 4) & 15);
                    outCode[7] = (byte)((inCode[offset+3] >> 0) & 15);
                    break;
                case 40000:
                    outCode[0] = (byte) ((inCode[offset+0] >> 3) & 31);
                    // Codewords 1, 3, 4 and 6 span byte edges. Codeword 1 is the first byte's low
                    // three bits followed by the second byte's top two bits.
                    outCode[1] = (byte) (((inCode[offset+0] & 7) <<2) | (inCode[offset+1] >> 6)	); // 2 бита
                    outCode[2] = (byte) ((inCode[offset+1] >> 1) & 31);
                    outCode[3] = (byte) (((inCode[offset+1] & 1) <<4) | (inCode[offset+2] >> 4)	); //+4
                    outCode[4] = (byte) (((inCode[offset+2] & 15) <<1) | (inCode[offset+3] >> 7)	); //+1
                    outCode[5] = (byte) ((inCode[offset+3] >> 2) & 31);
                    outCode[6] = (byte) (((inCode[offset+3] & 3) <<3) | (inCode[offset+4] >> 5)	);// +3
                    outCode[7] = (byte) ((inCode[offset+4] >> 0) & 31);
                    break;
            }
        }
        /// <summary>
        /// IP - Камеры используют обратную последовательность байт при кодировании g726( смотри мануал Axis F- серии и Selenio серии).
        /// </summary>
        public static void UnpackCodewordLittleEndian(byte[] inCode, int offset, int bitrate, out byte[] outCode)
        {
            if (inCode == null)
                throw new ArgumentNullException("inCode");
            if (offset > inCode.Length)
                throw new ArgumentOutOfRangeException("offset");

            outCode = new byte[8];

            switch (bitrate)
            {
                case 16000:
                    // Four 2-bit codewords per byte, lowest pair first: byte 0x1B yields 3, 2, 1,
                    // 0, the reverse of the big-endian order.
                    outCode[3] = (byte) ((inCode[offset+0] >> 6) & 3);
                    outCode[2] = (byte) ((inCode[offset+0] >> 4) & 3);
                    outCode[1] = (byte) ((inCode[offset+0] >> 2) & 3);
                    outCode[0] = (byte) ((inCode[offset+0] >> 0) & 3);
                    
                    outCode[7] = (byte) ((inCode[offset+1] >> 6) & 3);
                    outCode[6] = (byte) ((inCode[offset+1] >> 4) & 3);
                    outCode[5] = (byte) ((inCode[offset+1] >> 2) & 3);
                    outCode[4] = (byte) ((inCode[offset+1] >> 0) & 3);
                    break;
                case 24000:
                    outCode[0] = (byte)((inCode[offset+0] >> 0) & 7);
                    outCode[1] = (byte)((inCode[offset+0] >> 3) & 7);
                    // The first byte's top two bits form the low bits of codeword 2, and bit 0 of
                    // the second byte becomes its bit 2. Codeword 5 likewise joins bit 7 of the
                    // second byte with the low two bits of the third.
                    outCode[2] = (byte)( (inCode[offset+0] >> 6) & 3 | ((inCode[offset+1] & 1) << 2) );
                    outCode[3] = (byte)( (inCode[offset+1] >> 1) & 7 );
                    outCode[4] = (byte)( (inCode[offset+1] >> 4) & 7 );
                    outCode[5] = (byte)( (inCode[offset+1] >> 7) & 1 | ((inCode[offset+2] & 3) << 1) );
                    outCode[6] = (byte)((inCode[offset+2] >> 2) & 7);
                    outCode[7] = (byte)((inCode[offset+2] >> 5) & 7);
                    break;
                case 32000:
                    // Low nibble first: 0x3C yields 12 then 3.
                    outCode[1] = (byte)((inCode[offset+0] >> 4) & 15);
                    outCode[0] = (byte)((inCode[offset+0] >> 0) & 15);
                    outCode[3] = (byte)((inCode[offset+1] >> 4) & 15);
                    outCode[2] = (byte)((inCode[offset+1] >> 0) & 15);
                    outCode[5] = (byte)((inCode[offset+2] >> 4) & 15);
                    outCode[4] = (byte)((inCode[offset+2] >> 0) & 15);
                    outCode[7] = (byte)((inCode[offset+3] >> 4) & 15);
                    outCode[6] = (byte)((inCode[offset+3] >> 0) & 15);
                    break;
                case 40000:
                    outCode[0] = (byte) ((inCode[offset+0] >> 0) & 31);
                    // Codewords 1, 3, 4 and 6 take their low part from the high bits of one byte
                    // and their high part from the low bits of the next byte.
                    outCode[1] = (byte) ((inCode[offset+0] >> 5) &  7 |  ((inCode[offset+1] & 3) << 3) ); 
                    outCode[2] = (byte) ((inCode[offset+1] >> 2) & 31);
                    outCode[3] = (byte) ((inCode[offset+1] >> 7) & 1  |  ((inCode[offset+2] & 15) <<1) ); 
                    outCode[4] = (byte) ((inCode[offset+2] >> 4) & 15 |  ((inCode[offset+3] & 1) <<4)  ); 
                    outCode[5] = (byte) ((inCode[offset+3] >> 1) & 31);
                    outCode[6] = (byte) ((inCode[offset+3] >> 6) &  3  | ((inCode[offset+4] & 7) <<2) ); 
                    outCode[7] = (byte) ((inCode[offset+4] >> 3) & 31);
                    break;
            }
        }
    }
}
