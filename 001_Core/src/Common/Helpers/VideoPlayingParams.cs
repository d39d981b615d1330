namespace Common.Helpers
{
    /// <summary>
    /// Stream, codec, frame size and rate asked of the server, and the turn to apply to the
    /// picture.
    /// </summary>
    public class VideoPlayingParams
    {
        public VideoPlayingParams(StreamType videoStreamType, VideoStreamFormat videoFormat, CustomSize frameSize, int fps,
            RotationMode rotationMode = RotationMode.NoRotate)
        {
            VideoStreamType = videoStreamType;
            VideoFormat = videoFormat;
            FrameSize = frameSize;
            Fps = fps;
            RotationMode = rotationMode;
        }

        public StreamType VideoStreamType { get; }

        public VideoStreamFormat VideoFormat { get; }

        public CustomSize FrameSize { get; }

        public int Fps { get; }

        public RotationMode RotationMode { get; }
    }
}
