using System;
using Common.Helpers;

namespace Core.Helpers.Video
{
    /// <summary>
    /// Receives a channel's stream and hands out its frames one by one.
    /// </summary>
    public interface IVideoStreamSource<T>
    {
        event Action<T> FrameReceived;

        /// <summary>
        /// Raised with the time of the last frame when the archive has ended.
        /// </summary>
        event Action<DateTime> LastFrameMarkReceived;

        void StartReceivingFrames(ChannelConnectionParams connectionParams);

        void StopReceivingFrames();
    }
}
