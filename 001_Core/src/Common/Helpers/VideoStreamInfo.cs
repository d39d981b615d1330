namespace Common.Helpers
{
    /// <summary>
    /// A camera stream chosen to be played: which of the camera's streams, and its codec.
    /// </summary>
    public class VideoStreamInfo
    {
        public VideoStreamInfo(StreamType type, VideoStreamFormat format)
        {
            Type = type;
            Format = format;
        }

        public StreamType Type { get; }

        public VideoStreamFormat Format { get; }
    }
}
