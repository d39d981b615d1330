using System;
using System.IO;
using Common.Util;

namespace Common.Sound.IMA
{
    /// <summary>
    /// IMA (DVI) ADPCM decoder for the block layout of WAVE format 0x0011: each block starts, per
    /// channel, with the first sample (16-bit) and the step index, followed by 4-bit codes, low
    /// nibble first, interleaved in runs of 8 codes (4 bytes) per channel. Output is 16-bit
    /// little-endian PCM, channels interleaved.
    /// </summary>
    public class ImaDecoder
    {
        private static readonly int[] IndexTable =
        {
            -1, -1, -1, -1, 2, 4, 6, 8,
            -1, -1, -1, -1, 2, 4, 6, 8
        };

        private static readonly int[] StepTable =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17,
            19, 21, 23, 25, 28, 31, 34, 37, 41, 45,
            50, 55, 60, 66, 73, 80, 88, 97, 107, 118,
            130, 143, 157, 173, 190, 209, 230, 253, 279, 307,
            337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
            876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066,
            2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358,
            5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899,
            15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767
        };

        private const int HeaderSizePerChannel = 4;
        private const int CodeBytesPerRun = 4;

        private readonly int _channels;
        private readonly int _blockSize;

        public ImaDecoder(AudioFrameInfo frameInfo)
        {
            // A content type without the keys leaves them 0: mono, and the 8 kHz block size.
            _channels = frameInfo.Channels > 0 ? frameInfo.Channels : 1;
            // The usual block size: 256 bytes per channel up to 11025 Hz, doubling with the rate,
            // e.g. 512 at 22050 Hz and 1024 at 44100 Hz for mono.
            _blockSize = 256 * _channels * Math.Max(1, frameInfo.SamplesPerSec / 11025);
        }

        /// <summary>
        /// Decodes whole blocks and a shorter last block, as the last block of a WAVE file may be.
        /// Bytes too few for a header, or for a full run of codes, are dropped.
        /// </summary>
        public void Decode(byte[] data, Stream output)
        {
            for (int offset = 0; offset < data.Length; offset += _blockSize)
            {
                int length = Math.Min(_blockSize, data.Length - offset);
                if (length < HeaderSizePerChannel * _channels)
                {
                    break;
                }

                byte[] pcm = DecodeBlock(data, offset, length);
                output.Write(pcm, 0, pcm.Length);
            }
        }

        private byte[] DecodeBlock(byte[] data, int offset, int length)
        {
            var predictors = new int[_channels];
            var stepIndexes = new int[_channels];
            int runs = (length - HeaderSizePerChannel * _channels) / (CodeBytesPerRun * _channels);
            // The header sample plus 8 samples per run.
            int samplesPerChannel = 1 + runs * 2 * CodeBytesPerRun;
            var pcm = new byte[samplesPerChannel * _channels * 2];

            int ptr = offset;
            for (int channel = 0; channel < _channels; channel++)
            {
                predictors[channel] = (short)(data[ptr] | (data[ptr + 1] << 8));
                stepIndexes[channel] = Clamp(data[ptr + 2], 0, StepTable.Length - 1);
                // The fourth header byte is reserved.
                ptr += HeaderSizePerChannel;
                WriteSample(pcm, 0, channel, predictors[channel]);
            }

            for (int run = 0; run < runs; run++)
            {
                for (int channel = 0; channel < _channels; channel++)
                {
                    int sampleIndex = 1 + run * 2 * CodeBytesPerRun;
                    for (int i = 0; i < CodeBytesPerRun; i++)
                    {
                        byte codes = data[ptr++];
                        WriteSample(pcm, sampleIndex++, channel, DecodeCode(codes & 0x0F, ref predictors[channel], ref stepIndexes[channel]));
                        WriteSample(pcm, sampleIndex++, channel, DecodeCode(codes >> 4, ref predictors[channel], ref stepIndexes[channel]));
                    }
                }
            }

            return pcm;
        }

        /// <summary>
        /// One step of the IMA algorithm: the difference is step * (code magnitude + 1/2) / 4,
        /// summed from shifts as the reference decoder does, and the step index moves by the table.
        /// </summary>
        private static int DecodeCode(int code, ref int predictor, ref int stepIndex)
        {
            int step = StepTable[stepIndex];
            int difference = step >> 3;
            if ((code & 4) != 0)
            {
                difference += step;
            }
            if ((code & 2) != 0)
            {
                difference += step >> 1;
            }
            if ((code & 1) != 0)
            {
                difference += step >> 2;
            }

            predictor = Clamp((code & 8) != 0 ? predictor - difference : predictor + difference, short.MinValue, short.MaxValue);
            stepIndex = Clamp(stepIndex + IndexTable[code], 0, StepTable.Length - 1);
            return predictor;
        }

        private void WriteSample(byte[] pcm, int sampleIndex, int channel, int sample)
        {
            int position = (sampleIndex * _channels + channel) * 2;
            pcm[position] = (byte)(sample & 0xFF);
            pcm[position + 1] = (byte)((sample >> 8) & 0xFF);
        }

        private static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
