extern alias android;

using System;
using System.IO;
using System.Threading.Tasks;
using Common.Helpers;
using Common.Sound;
using Common.Sound.G711A;
using Common.Sound.G711U;
using Common.Sound.G726;
using Common.Util;
using Xunit;
using AndroidAudioPlayer = android::Brirarel.Sound.AndroidAudioPlayer;
using AndroidAudioPlayerConfigFactory = android::Brirarel.Sound.AndroidAudioPlayerConfigFactory;

namespace Brirarel.Tests
{
    public class SoundDecodersTests
    {
        private static short[] Samples(byte[] pcm)
        {
            var samples = new short[pcm.Length / 2];
            Buffer.BlockCopy(pcm, 0, samples, 0, pcm.Length);
            return samples;
        }

        // G.711 table 1/2: A-law 0xD5/0x55 are the smallest steps (+-8), 0xAA/0x2A the largest
        // (+-32256); 0xE5 (0xB0 once the even bits are inverted) is segment 3, step 0: 0x108 << 2.
        [Fact]
        public void ALawStrategyDecodesG711Codes()
        {
            var pcm = new ALawDecodingStrategy().Decode(new byte[] { 0xD5, 0x55, 0xAA, 0x2A, 0xE5 });

            Assert.Equal(new short[] { 8, -8, 32256, -32256, 1056 }, Samples(pcm));
        }

        // mu-law: 0xFF and 0x7F are the two zeros, 0x80/0x00 the extremes (+-32124); 0xCF (0x30
        // once inverted) is segment 3, step 0 of the positive half: (0x84 << 3) - 0x84.
        [Fact]
        public void MuLawStrategyDecodesG711Codes()
        {
            var pcm = new MuLawDecodingStrategy().Decode(new byte[] { 0xFF, 0x7F, 0x80, 0x00, 0xCF });

            Assert.Equal(new short[] { 0, 0, 32124, -32124, 924 }, Samples(pcm));
        }

        // From the reset state (y = 544, no prediction) the first sample is the anti-log of
        // DQLN(I) + y/4 with the sign of I, as 14-bit linear PCM shifted to 16 bits.
        [Theory]
        [InlineData(16000, new byte[] { 0x40, 0x00 }, 60)]     // I = 1: DQLN 365
        [InlineData(16000, new byte[] { 0x80, 0x00 }, -60)]    // I = 2: the sign bit
        [InlineData(24000, new byte[] { 0x60, 0x00, 0x00 }, 60)] // I = 3: DQLN 373
        [InlineData(24000, new byte[] { 0x20, 0x00, 0x00 }, 16)] // I = 1: DQLN 135
        [InlineData(32000, new byte[] { 0x70, 0, 0, 0 }, 88)]  // I = 7: DQLN 425
        [InlineData(32000, new byte[] { 0x80, 0, 0, 0 }, -88)] // I = 8
        [InlineData(32000, new byte[] { 0xF0, 0, 0, 0 }, 0)]   // I = 15: DQLN -infinity
        [InlineData(40000, new byte[] { 0x78, 0, 0, 0, 0 }, 188)]  // I = 15: DQLN 566
        [InlineData(40000, new byte[] { 0x08, 0, 0, 0, 0 }, 4)]    // I = 1: DQLN -66
        public void G726DecodesTheFirstCodewordOfEachRate(int bitrate, byte[] frame, short expected)
        {
            var frameInfo = new AudioFrameInfo(frame, DateTime.UtcNow,
                $"audio, MediaType=G726, SamplesPerSecond=8000, Bitrate={bitrate}, BitOrder=BigEndian");
            var output = new MemoryStream();

            new G726Decoder(frameInfo).Decode(frame, output);

            var samples = Samples(output.ToArray());
            Assert.Equal(AudioFormat.G726, frameInfo.AudioFormat);
            Assert.Equal(8, samples.Length);
            Assert.Equal(expected, samples[0]);
        }

        [Fact]
        public void G726BitOrderPicksTheCodewordFromTheRightEndOfTheByte()
        {
            var frame = new byte[] { 0x17, 0, 0, 0 };
            short FirstSample(string bitOrder)
            {
                var info = new AudioFrameInfo(frame, DateTime.UtcNow, $"audio, MediaType=g726, Bitrate=32000, BitOrder={bitOrder}");
                var output = new MemoryStream();
                new G726Decoder(info).Decode(frame, output);
                return Samples(output.ToArray())[0];
            }

            Assert.Equal(8, FirstSample("BigEndian"));      // high nibble: I = 1
            Assert.Equal(88, FirstSample("LittleEndian"));  // low nibble: I = 7
        }

        [Fact]
        public void AudioWithoutMediaTypeIsEightKilohertzMuLaw()
        {
            var info = new AudioFrameInfo(new byte[1], DateTime.UtcNow, "audio");

            Assert.Equal(AudioFormat.G711U, info.AudioFormat);
            Assert.Equal(8000, info.SamplesPerSec);
            Assert.Equal(8, info.BitsPerSample);
        }

        // An AAC stream at a rate the decoder can't be set up for: the player is not configured
        // with the dead decoder, so the frame is refused at once instead of waiting for its output.
        [Fact]
        public void AnAacFrameWhoseDecoderFailsToStartIsRefused()
        {
            var keeper = new AudioPlayerKeeper(new AndroidAudioPlayer(), new AndroidAudioPlayerConfigFactory());
            var type = "audio, MediaType=AAC, SamplesPerSecond=12345, BitsPerSample=16, Channels=1";
            var frame = new RawFrame(new ByteDataChunk(new byte[8]), type, DateTime.UtcNow, DateTime.UtcNow);

            var enqueue = Task.Run(() => keeper.EnqueueAudioFrame(frame, new AudioFrameInfo(frame)));

            Assert.Same(enqueue, Task.WhenAny(enqueue, Task.Delay(5000)).Result);
            Assert.IsType<InvalidOperationException>(enqueue.Exception?.InnerException);
        }
    }
}
