using System;

namespace Core.Helpers.Video
{
    /// <summary>
    /// A received video frame as the stream sources pass it on.
    /// </summary>
    public interface IFrameWrapper
    {
        DateTime TimeStampUtc { get; }

        DateTime ReceiveTimeUtc { get; }

        /// <summary>
        /// True for a frame a decoder can start from.
        /// </summary>
        bool IsIndependentFrame { get; }
    }
}
