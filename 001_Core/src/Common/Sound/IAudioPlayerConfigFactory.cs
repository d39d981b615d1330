using Common.Util;

namespace Common.Sound
{
    /// <summary>
    /// Builds the player configuration (accumulator and decoder) for an audio format; each
    /// platform supplies its own.
    /// </summary>
    public interface IAudioPlayerConfigFactory
    {
        AudioPlayerConfig CreateConfig(AudioFrameInfo audioFrameInfo);
    }
}
