/*
 * Expands 8-bit mu-law (G.711U) bytes to 16-bit PCM through a static lookup table that the static
 * constructor builds from Decode. The overloads decode one byte, an array into shorts, or an array
 * into little-endian byte pairs. MuLawDecodingStrategy instead writes each sample via BitConverter
 * in the machine's byte order.
 */
using System;
using System.Text;
using System.IO;

namespace Common.Sound.G711U
{
    /// <summary>
    /// Class implement mu-Law(G711U) Decoding algorithm(public domain algorithm).
    /// </summary>
    public static class MuLawDecoder
    {
        private static readonly short[] MuLawToPcmMap;

        static MuLawDecoder()
        {
            MuLawToPcmMap = new short[256];
            for (byte i = 0; i < 255; i++)
            {
                MuLawToPcmMap[i] = Decode(i);
            }
        }

        private static short Decode(byte mulaw)
        {
            //HACK: http://forum.doom9.org/showthread.php?s=2d2341b604da28f02dc94061bc22e1b0&p=1561329#post1561329
            mulaw = (byte)~mulaw;


            // After inversion, bit 7 is the sign, bits 4-6 the exponent and bits 0-3 the mantissa.
            // For example, input 0x00 inverts to 0xFF: (0x1F<<1)+1 = 0x3F, shifted by 9 gives
            // 32256, and minus 0x84 gives 32124. It is returned as -32124 because the sign bit is
            // set.
            int sign = mulaw & 0x80;
            int exponent = (mulaw & 0x70) >> 4;
            int data = (mulaw & 0x0f);

            data |= 0x10;
            data <<= 1;
            data += 1;
            data <<= (exponent + 2);
            data -= 0x84; //132;

            return (short)((sign == 0) ? data : -data);
        }

        /// <summary>
        /// Декодирование G711U к PCM
        /// </summary>
        public static short MuLawDecode(byte mulaw)
        {
            return MuLawToPcmMap[mulaw];
        }

        public static short[] MuLawDecode(byte[] data)
        {
            int length = data.Length;


            var result = new short[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = MuLawToPcmMap[data[i]];
            }

            return result;
        }

        public static void MuLawDecode(byte[] data, out short[] decoded)
        {
            int length = data.Length;

            decoded = new short[length];
            for (int i = 0; i < length; i++)
            {
                decoded[i] = MuLawToPcmMap[data[i]];
            }
        }

        public static void MuLawDecode(byte[] data, out byte[] decoded)
        {
            int length = data.Length;

            // Each sample takes two output bytes, low byte first, so n input bytes give 2n output
            // bytes whatever the machine byte order.
            decoded = new byte[length*2];
            for (int i = 0; i < length; i++)
            {
                decoded[2*i] = (byte)(MuLawToPcmMap[data[i]] & 0xFF);
                decoded[2 * i + 1] = (byte)(MuLawToPcmMap[data[i]] >> 8);
            }
        }
    }

    public class MuLawDecodingStrategy : BaseDecodingStrategy
    {
        protected override void DecodeTo(byte[] data, Stream outputStream)
        {
            for (var i = 0; i < data.Length; i++)
            {
                var sample = MuLawDecoder.MuLawDecode(data[i]);
                outputStream.Write(BitConverter.GetBytes(sample), 0, 2);
            }
        }
		
    }
}
