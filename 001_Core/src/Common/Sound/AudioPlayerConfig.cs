/*
 * Holds the accumulator, decoding strategy and frame description as one immutable object for
 * AudioPlayer.Configure to copy into its fields. The constructor does not validate its arguments,
 * so nulls pass straight through to the player.
 */
using Common.Util;

namespace Common.Sound
{
    public class AudioPlayerConfig
    {
        public AudioFrameInfo AudioFrameInfo { get; }

        public BaseDecodingStrategy DecodingStrategy { get; }

        public SoundPacketAccumulator SoundPacketAccumulator { get; }

        public AudioPlayerConfig(SoundPacketAccumulator    soundPacketAccumulator,
                                 BaseDecodingStrategy      decodingStrategy,
                                 AudioFrameInfo            audioFrameInfo)
        {
            SoundPacketAccumulator = soundPacketAccumulator;
            DecodingStrategy       = decodingStrategy;
            AudioFrameInfo         = audioFrameInfo;
        }
    }
}
