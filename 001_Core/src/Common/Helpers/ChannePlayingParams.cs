using System;

namespace Common.Helpers
{
    /// <summary>
    /// The channel to play and what it is opened for.
    /// </summary>
    public class ChannePlayingParams
    {
        public ChannePlayingParams(Guid channelId, VideoModeTypes videoMode)
        {
            ChannelId = channelId;
            VideoMode = videoMode;
        }

        public Guid ChannelId { get; }

        public VideoModeTypes VideoMode { get; }
    }
}
