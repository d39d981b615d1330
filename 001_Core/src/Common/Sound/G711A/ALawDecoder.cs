/*
 * Expands 8-bit A-law (G.711A) bytes to 16-bit PCM through a 256-entry table that the static
 * constructor fills once from Decode. ALawDecodingStrategy writes each sample as two bytes in the
 * machine's byte order via BitConverter.
 */
using System;
using System.Text;
using System.IO;

namespace Common.Sound.G711A
{
    /// <summary>
    /// Class implement ALaw(G711A) Decoding algorithm(public domain algorithm).
    /// </summary>
    public class ALawDecoder
    {
        private static readonly short[] ALawToPcmMap;

        static ALawDecoder()
        {
            ALawToPcmMap = new short[256];
            for (int i = 0; i < 256; i++)
            {
                ALawToPcmMap[i] = Decode((byte)i);
            }
        }

        private static short Decode(byte alaw)
        {
            // XOR with 0xD5 flips the sign and alternate bits. For example, input 0xFF becomes
            // 0x2A: sign 0, exponent 2, mantissa 0xA. That gives (0xA<<4)+8+0x100 = 424, shifted
            // left once to 848.
            alaw ^= 0xD5;

            int sign = alaw & 0x80;
            int exponent = (alaw & 0x70) >> 4;
            int data = alaw & 0x0f;

            data <<= 4;
            data += 8; //0x8

            if (exponent != 0)
                data += 0x100; //0x108

            if (exponent > 1)
                data <<= (exponent - 1);
            
            return (short)((sign == 0) ? data : -data);
        }
        /// <summary>
        /// Декодирование G711A к PCM
        /// </summary>
        public static short ALawDecode(byte mulaw)
        {
            return ALawToPcmMap[mulaw];
        }
    }

    public class ALawDecodingStrategy : BaseDecodingStrategy
    {
        protected override void DecodeTo(byte[] data, Stream outputStream)
        {
            for (var i = 0; i < data.Length; i++)
            {
                var sample = ALawDecoder.ALawDecode(data[i]);
                outputStream.Write(BitConverter.GetBytes(sample), 0, 2);
            }
        }
    }
}
