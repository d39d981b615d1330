namespace Common.Sound
{
    // ReSharper disable once InconsistentNaming
    public static class ALawDecoder
    {
        // ReSharper disable once InconsistentNaming
        private static readonly short[] ALawToPcmMap;

        /// <summary>
        /// All 256 codes are decoded once here, so every public overload is a plain table lookup.
        /// </summary>
        static ALawDecoder()
        {
            // Build the map  
            ALawToPcmMap = new short[256];

            for (var i = 0; i < 256; i++) ALawToPcmMap[i] = Decode((byte) i);
        }

        /// <summary>  
        /// This is my C# adaption of the G.711 A-Law   
        /// decoding algorithm outlined in the PJMedia codebase. You can find the comments   
        /// and original code at   
        /// http://www.opensource.apple.com/source/pjsip/pjsip-7/pjmedia/src/pjmedia-codec   
        /// /alaw_ulaw.c  
        /// </summary>  
        /// <param name="alaw">An A-Law encoded byte.</param>  
        /// <returns>A decoded PCM16 value.</returns>  
        private static short Decode(byte alaw)
        {
            // G.711 A-law inverts the sign bit and every even bit. This XOR undoes both.
            alaw ^= 0xD5;

            int sign = alaw & 0x80;
            var exponent = (alaw & 0x70) >> 4;
            var data = alaw & 0x0f;

            // Example: exponent 0 and mantissa 0 give 8, so 0xD5 decodes to +8. Exponent 7 and
            // mantissa 15 give (248 + 256) << 6 = 32256, the largest magnitude.
            data <<= 4;
            data += 8; // Add offset  
            if (exponent != 0) data += 0x100;
            if (exponent > 1) data <<= exponent - 1;

            // Bit 7 set after the XOR means a negative sample.
            return (short) (sign == 0 ? data : -data);
        }

        /// <summary>  
        /// Decodes the given A-Law encoded byte.  
        /// </summary>  
        /// <param name="alaw">A byte to be decoded.</param>  
        /// <returns>A decoded 16-bit signed PCM sample.</returns>  
        public static short ALawDecode(byte alaw)
        {
            return ALawToPcmMap[alaw];
        }

        /// <summary>  
        /// Attempts to decode the given byte array assuming A-Law  
        /// encoding.  
        /// </summary>  
        /// <param name="data">Array containing A-Law encoded bytes.</param>  
        /// <returns>Decoded data in PCM16 (16-bit signed PCM) format.</returns>  
        public static short[] ALawDecode(byte[] data)
        {
            var count = data.Length;
            var decoded = new short[count];

            for (var i = 0; i < count; ++i) decoded[i] = ALawToPcmMap[data[i]];

            return decoded;
        }

        public static void ALawDecode(byte[] data, out short[] decoded)
        {
            var count = data.Length;
            decoded = new short[count];

            for (var i = 0; i < count; ++i) decoded[i] = ALawToPcmMap[data[i]];
        }

        /// <summary>
        /// Writes each sample as two bytes, low byte first, so the output is twice the input
        /// length.
        /// </summary>
        public static void ALawDecode(byte[] data, out byte[] decoded)
        {
            var count = data.Length;
            decoded = new byte[count * 2];

            for (var i = 0; i < count; ++i)
            {
                // Decode   
                decoded[2 * i] = (byte) (ALawToPcmMap[data[i]] & 0x00FF);
                decoded[2 * i + 1] = (byte) (ALawToPcmMap[data[i]] >> 8);
            }
        }
    }
}
