using System;
using Core.Helpers.ConnectionParameters;

namespace Common.Helpers
{
    /// <summary>
    /// Everything needed to open one channel's stream, and the URL of the live stream request built
    /// from it. ArchiveConnectionParams builds the archive one.
    /// </summary>
    public class ChannelConnectionParams
    {
        private const string TranscodedVideoRequestType = "mobile";
        private const string VideoDataRequestType = "videodata";

        /// <param name="channelParams">Параметры канала с данными.</param>
        /// <param name="serverParams">Параметры сервера с данными.</param>
        /// <param name="videoParams">Параметры качества передачи видео изображения.</param>
        /// <param name="audioParams">Параметры включения звука от камеры.</param>
        public ChannelConnectionParams(
            ChannePlayingParams channelParams,
            ServerConnectionParams serverParams,
            VideoPlayingParams videoParams,
            AudioPlayingParams audioParams)
        {
            ChannelParams = channelParams;
            ServerParams = serverParams;
            VideoParams = videoParams;
            AudioParams = audioParams;
        }

        public ChannePlayingParams ChannelParams { get; }

        public ServerConnectionParams ServerParams { get; }

        public VideoPlayingParams VideoParams { get; }

        public AudioPlayingParams AudioParams { get; }

        /// <summary>
        /// Channel name, for the logs only.
        /// </summary>
        public string Name { get; set; }

        public Guid Id => ChannelParams.ChannelId;

        public VideoModeTypes VideoMode => ChannelParams.VideoMode;

        public VideoStreamFormat VideoFormat => VideoParams.VideoFormat;

        public CustomSize FrameSize => VideoParams.FrameSize;

        public int Fps => VideoParams.Fps;

        /// <summary>
        /// Null when no audio parameters were given.
        /// </summary>
        public bool? IsSoundSupport => AudioParams?.IsSoundEnabled;

        /// <summary>
        /// H.264 and HEVC streams are sent as they are ("videodata"); anything else is asked as
        /// MJPEG the server transcodes to the requested size ("mobile").
        /// </summary>
        public string GetRequestType()
        {
            return VideoFormat == VideoStreamFormat.H264 || VideoFormat == VideoStreamFormat.HEVC
                ? VideoDataRequestType
                : TranscodedVideoRequestType;
        }

        /// <summary>
        /// Full URL of the stream request.
        /// </summary>
        public string GetQueryString(string requestType)
        {
            return CreateQuery(requestType);
        }

        /// <summary>
        /// Live query: the archive one without its mode, time, speed and direction, plus the camera
        /// stream by its configuration name when one was chosen. Values are not URL-encoded.
        /// </summary>
        protected virtual string CreateQuery(string requestType)
        {
            var uType = ServerParams.GetUserType();
            string query = $"{ServerParams.Url}/{requestType}?" +
                    $"channelid={Id}&usertype={uType}&" +
                    $"resolutionX={FrameSize.Width}&resolutionY={FrameSize.Height}&fps={Fps}";
            string streamName = GetStreamName(VideoParams.VideoStreamType);
            if (streamName != null)
            {
                query += $"&streamtype={streamName}";
            }
            if (IsSoundSupport == true)
            {
                query += "&sound=on&soundformat=g711u";
            }
            return query;
        }

        /// <summary>
        /// The stream names of the server's configuration. Written out because the enum has several
        /// names for each of these values.
        /// </summary>
        private static string GetStreamName(StreamType streamType)
        {
            switch (streamType)
            {
                case StreamType.Main:
                    return "Main";
                case StreamType.Alternative:
                    return "Alternative";
                default:
                    return null;
            }
        }
    }
}
