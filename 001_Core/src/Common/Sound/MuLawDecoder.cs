namespace Common.Sound
{
    using System;
    using Util;

    public static class MuLawDecoder
    {
        // ReSharper disable once InconsistentNaming
        private static readonly short[] MuLawToPcmMap;
        /// <summary>
        /// Bias added at encoding. Subtracting it makes code 0xFF decode to 0.
        /// </summary>
        public const int Bias = 0x84; // 132

        /// <summary>
        /// All 256 codes are decoded once, so lookups need no arithmetic.
        /// </summary>
        static MuLawDecoder()
        {
            // Build the map  
            MuLawToPcmMap = new short[256];

            for (var i = 0; i < 256; i++)
                MuLawToPcmMap[i] = Decode((byte) i);
        }

        /// <summary>  
        /// This is my C# adaption of the G.711 Mu-Law   
        /// decoding algorithm outlined in the PJMedia codebase. You can find the comments   
        /// and original code at   
        /// http://www.opensource.apple.com/source/pjsip/pjsip-7/pjmedia/src/pjmedia-codec   
        /// /alaw_ulaw.c  
        /// </summary>  
        /// <param name="mulaw">An mu-law encoded byte.</param>  
        /// <returns>A decoded PCM16 value.</returns>  
        private static short Decode(byte mulaw)
        {
            // µ-law stores codes bit-inverted.
            mulaw = (byte) ~mulaw;

            int sign = mulaw & 0x80;
            var exponent = (mulaw & 0x70) >> 4;
            var data = mulaw & 0x0f;

            // Magnitude is ((mantissa | 16) * 2 + 1) << (exponent + 2), minus the bias. Example:
            // 0x80 complements to exponent 7, mantissa 15, giving (31 * 2 + 1) << 9 = 32256, minus
            // 132 = 32124, the largest value.
            data |= 0x10;
            data <<= 1;
            data += 1;
            data <<= exponent + 2;
            data -= Bias;

            return (short) (sign == 0 ? data : -data);
        }

        /// <summary>  
        /// Decodes the given Mu-Law encoded byte.  
        /// </summary>  
        /// <param name="mulaw">A byte to be decoded.</param>  
        /// <returns>A decoded 16-bit signed PCM sample.</returns>  
        public static short MuLawDecode(byte mulaw)
        {
            return MuLawToPcmMap[mulaw];
        }

        /// <summary>  
        /// Attempts to decode the given byte array assuming µ-Law  
        /// encoding.  
        /// </summary>  
        /// <param name="data">Array containing µ-Law encoded bytes.</param>  
        /// <returns>Decoded data in PCM16 (16-bit signed PCM) format.</returns>  
        public static short[] MuLawDecode(byte[] data)
        {
            var count = data.Length;
            var decoded = new short[count];

            for (var i = 0; i < count; ++i)
                decoded[i] = MuLawToPcmMap[data[i]];

            return decoded;
        }

        public static void MuLawDecode(byte[] data, out short[] decoded)
        {
            var count = data.Length;
            decoded = new short[count];

            for (var i = 0; i < count; ++i)
                decoded[i] = MuLawToPcmMap[data[i]];
        }

        /// <summary>
        /// Reads Length bytes starting at BeginOffset. Output indices are relative to BeginOffset,
        /// two bytes per sample, low byte first.
        /// </summary>
        public static void MuLawDecode(ByteDataChunk data, out byte[] decoded)
        {
            var count = data.Length;
            decoded = new byte[count * 2];

            for (var i = data.BeginOffset; i < data.BeginOffset + count; ++i)
            {
                var outIndex = i - data.BeginOffset;
                // Decode   
                decoded[2 * outIndex] = (byte) (MuLawToPcmMap[data[i]] & 0x00FF);
                decoded[2 * outIndex + 1] = (byte) (MuLawToPcmMap[data[i]] >> 8);
            }
        }
    }
}
