namespace Common.Sound
{
    /// <summary>
    /// G.711 µ-law encoding of 16-bit PCM, the inverse of MuLawDecoder.
    /// </summary>
    public static class MuLawEncoder
    {
        /// <summary>
        /// Largest magnitude that still fits the top segment once the bias is added.
        /// </summary>
        private const int Clip = 32635;

        /// <summary>
        /// Encodes little-endian 16-bit samples, two bytes each, into one µ-law byte per sample. A
        /// trailing odd byte is ignored.
        /// </summary>
        public static byte[] MuLawEncode(byte[] pcm)
        {
            var encoded = new byte[pcm.Length / 2];
            for (var i = 0; i < encoded.Length; i++)
            {
                encoded[i] = MuLawEncode((short)(pcm[2 * i] | (pcm[2 * i + 1] << 8)));
            }

            return encoded;
        }

        private static byte MuLawEncode(short pcm)
        {
            int sample = pcm;
            int sign = 0;
            if (sample < 0)
            {
                sign = 0x80;
                sample = -sample;
            }

            if (sample > Clip)
            {
                sample = Clip;
            }

            // With the bias the magnitude lies in 132..32767; the segment (exponent) is the place of
            // its highest bit above bit 7, and the 4 bits under that bit are the step.
            sample += MuLawDecoder.Bias;
            int exponent = 7;
            for (int mask = 0x4000; (sample & mask) == 0 && exponent > 0; mask >>= 1)
            {
                exponent--;
            }

            int mantissa = (sample >> (exponent + 3)) & 0x0F;

            // µ-law stores codes bit-inverted.
            return (byte)~(sign | (exponent << 4) | mantissa);
        }
    }
}
