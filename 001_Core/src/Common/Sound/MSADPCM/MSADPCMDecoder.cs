/*
 * Decodes Microsoft ADPCM into 16-bit little-endian PCM. Input is cut into fixed-size blocks
 * chosen by sample rate, each block is decoded on its own, and the concatenation is written out
 * once. A block starts with per-channel header fields (predictor index, delta, two seed samples)
 * followed by 4-bit codes, high nibble first. Each code corrects a prediction built from the two
 * previous samples and a coefficient pair, then the step size adapts. An unsupported rate or any
 * exception returns false with nothing written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common.Util;

namespace Common.Sound.MSADPCM
{
    public class MSADPCMDecoder
    {
        /// <summary>
        /// Coefficient pairs are indexed by the header's predictor byte and applied to Sample1 and
        /// Sample2, with the sum divided by 256. A predictor byte above 6 throws, and Decode then
        /// returns false.
        /// </summary>
        private static readonly short[][] Coefficients = new short[][]
        {
                new short[] {256, 0},
                new short[] {512, -256},
                new short[] {0, 0},
                new short[] {192, 64},
                new short[] {240, 0},
                new short[] {460, -208},
                new short[] {392, -232}
        };
        /// <summary>
        /// Block size in bytes for each supported sample rate; any other rate makes Decode return
        /// false.
        /// </summary>
        private static readonly Dictionary<int, int> BlockSizes = new Dictionary<int, int>
        {
            { 8000, 256 },
            { 11025, 256 },
            { 22050, 512 },
            { 44100, 1024 }
        };

        private const int WBitsPerSample = 4;
        private readonly AudioFrameInfo _frameInfo;

        public MSADPCMDecoder(AudioFrameInfo frameInfo)
        {
            _frameInfo = frameInfo;
        }

        public bool Decode(byte[] encodedData, Stream outputStream)
        {
            try
            {
                if(BlockSizes.ContainsKey(_frameInfo.SamplesPerSec) == false)
                    return false;

                var deltaLen = BlockSizes[_frameInfo.SamplesPerSec];
                // Partial trailing blocks are dropped. For example, 600 bytes at 8000 Hz gives 2
                // blocks, and 88 bytes are ignored.
                var countBlock = encodedData.Length / deltaLen;

                byte[] decodedData = new byte[0];

                for (int nx = 0; nx < countBlock; nx++)
                {
                    var ptr = nx * deltaLen;

                    byte[] decodedBlockData = DecodeBlock(ptr, deltaLen, _frameInfo.Channels, encodedData);
                    var oldLen = decodedData.Length;
                    Array.Resize(ref decodedData, oldLen + decodedBlockData.Length);
                    Buffer.BlockCopy(decodedBlockData, 0, decodedData, oldLen, decodedBlockData.Length);
                }

                outputStream.Write(decodedData, 0, decodedData.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private byte[] DecodeBlock(int encodedOffset, int blockSize, int channelCount, byte[] encoded)
        {
            short[][] coeff = new short[2][];
            MSADPCMState[] state = new MSADPCMState[2];
            // Samples per channel: each channel has a 7-byte header, each remaining byte holds two
            // 4-bit codes, and the two seed samples are added. Mono 256 gives (249*8/4)+2 = 500;
            // stereo 512 gives (498*8/8)+2 = 500.
            int sampleCnt = ((blockSize - (7 * channelCount)) * 8 / (WBitsPerSample * channelCount)) + 2;
            // Stereo output is planar, not interleaved. The first channel fills the first
            // sampleCnt*2 bytes and the second channel starts here.
            int decodedOffset = sampleCnt * 2;
            int ptr = encodedOffset;
            int decodedPtr = 0;
            byte[] decoded = new byte[sampleCnt * 2 * channelCount];

            state[0] = new MSADPCMState();
            if (channelCount == 2)
            {
                state[1] = new MSADPCMState();
            }
            else
            {
                // In mono both slots refer to one state, so the high and low nibbles of each byte
                // decode as consecutive samples of the same channel.
                state[1] = state[0];
            }

            for (int nx = 0; nx < channelCount; nx++)
            {
                // Header fields are grouped by field, not by channel: all predictors come first,
                // then all deltas, then Sample1 values, then Sample2 values, each 16-bit value
                // little-endian.
                state[nx].Predictor = encoded[ptr];
                ptr++;
            }

            for (int nx = 0; nx < channelCount; nx++)
            {
                state[nx].Delta = (ushort)((((encoded[ptr + 1]) << 8) | (encoded[ptr])));
                ptr += 2;
            }

            for (int nx = 0; nx < channelCount; nx++)
            {
                state[nx].Sample1 = (short)((((encoded[ptr + 1]) << 8) | (encoded[ptr])));
                ptr += 2;
            }

            for (int nx = 0; nx < channelCount; nx++)
            {
                state[nx].Sample2 = (short)((((encoded[ptr + 1]) << 8) | (encoded[ptr])));
                ptr += 2;
            }

            coeff[0] = Coefficients[state[0].Predictor];
            coeff[1] = Coefficients[state[1].Predictor];
            // Seed samples are written oldest first (Sample2, then Sample1) and halved, to match
            // the halved samples that DecodeSample returns.
            short val = (short)(state[0].Sample2 >> 1);
            decoded[decodedPtr++] = (byte)(val & 0xff);
            decoded[decodedPtr++] = (byte)(val >> 8);

            val = state[0].Sample1;
            decoded[decodedPtr++] = (byte)((val >> 1) & 0xff);
            decoded[decodedPtr++] = (byte)((val >> 1) >> 8);

            if (2 == channelCount)
            {
                val = state[1].Sample2;
                decoded[decodedOffset++] = (byte)((val >> 1) & 0xff);
                decoded[decodedOffset++] = (byte)((val >> 1) >> 8);

                val = state[1].Sample1;
                decoded[decodedOffset++] = (byte)((val >> 1) & 0xff);
                decoded[decodedOffset++] = (byte)((val >> 1) >> 8);
            }

            // Each pass consumes one byte, which is two codes. Mono 256 therefore runs 498/2 = 249
            // passes, which is exactly the block's bytes after its 7-byte header.
            for (int nx = (sampleCnt - 2) * channelCount; nx > 0; nx -= 2)
            {
                byte code = (byte)((encoded[ptr] >> 4) & 0x0f);
                short sample = DecodeSample(state[0], code, coeff[0]);
                decoded[decodedPtr++] = (byte)(sample & 0xff);
                decoded[decodedPtr++] = (byte)(sample >> 8);

                code = (byte)(encoded[ptr] & 0x0f);
                sample = DecodeSample(state[1], code, coeff[1]);
                if (channelCount == 2)
                {
                    decoded[decodedOffset++] = (byte)(sample & 0xff);
                    decoded[decodedOffset++] = (byte)(sample >> 8);
                }
                else
                {
                    decoded[decodedPtr++] = (byte)(sample & 0xff);
                    decoded[decodedPtr++] = (byte)(sample >> 8);
                }
                ptr++;
            }

            return decoded;
        }

        private short DecodeSample(MSADPCMState state, byte code, short[] coefficient)
        {
            // Step adaptation factors in 1/256 units, indexed by the full 4-bit code (0 to 15).
            int[] adaptation_table = {
                230, 230, 230, 230, 307, 409, 512, 614,
                768, 614, 512, 409, 307, 230, 230, 230
            };
            int predictor;
            int snr;
            predictor = ((state.Sample1 * (coefficient[0]) +
                           state.Sample2 * (coefficient[1])) / 256);

            // The code is a 4-bit two's-complement value: with bit 3 set it is negative. For
            // example, 0x0E gives 14-16 = -2 steps.
            if (0 != (code & 0x08))
                predictor += state.Delta * (code - 0x10);
            else
                predictor += state.Delta * code;

            // The prediction is clamped to the 16-bit range before it is stored.
            if (predictor < -0x8000)
                predictor = -0x8000;
            else if (predictor > 0x7fff)
                predictor = 0x7fff;

            // The new delta is delta*factor/256 with a floor of 16. For example, delta 100 and
            // code 7 gives 100*614/256 = 239.
            snr = ((int)state.Delta * adaptation_table[code]) / 256;
            if (snr < 16)
                snr = 16;

            state.Delta = (ushort)snr;
            state.Sample2 = state.Sample1;
            // History keeps the full-scale value, but the returned sample is halved.
            state.Sample1 = (short)predictor; 

            return (short)(predictor >> 1);
        }

        /// <summary>
        /// Per-channel decoder state, seeded from the block header and advanced by each
        /// DecodeSample call.
        /// </summary>
        private class MSADPCMState
        {
            public byte     Predictor;
            public ushort   Delta;
            public short    Sample1;
            public short    Sample2;
        }
    }
}
