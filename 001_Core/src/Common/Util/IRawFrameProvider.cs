using Common.Helpers;

namespace Common.Util
{
    /// <summary>
    /// Source of a channel's received frames, as the decoders pull them.
    /// </summary>
    public interface IRawFrameProvider
    {
        /// <summary>
        /// Next frame, or null if none came within the timeout.
        /// </summary>
        RawFrame GetRawFrame(int timeOutMs = 0);

        /// <summary>
        /// False when the interval is not recent enough to be trusted.
        /// </summary>
        bool TryGetAvgFrameInterval(out double avgFrameInterval);

        void StartReceivingFrames(ChannelConnectionParams connectionParams);

        void StopReceivingFrames();
    }
}
