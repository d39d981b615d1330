using System.Collections.Generic;

namespace Common.Helpers
{
    /// <summary>
    /// Chooses which of a camera's streams to play, from the quality asked for, the codecs the
    /// device can decode and whether the archive is played.
    /// </summary>
    public class VideoStreamSelector
    {
        private readonly VideoStreamFormat _mainStreamFormat;
        private readonly VideoStreamFormat _alternativeStreamFormat;
        private readonly HashSet<VideoStreamFormat> _availableFormats;
        private readonly bool _isTranscodingAvailable;
        private readonly bool _isArchiveMode;

        /// <param name="mainStreamFormat">Codec of the camera's main stream.</param>
        /// <param name="alternativeStreamFormat">Codec of its alternative stream; NotSelected when it has none.</param>
        /// <param name="availableFormats">Codecs the device can play; null for any.</param>
        /// <param name="isTranscodingAvailable">Whether the server's MJPEG transcoding may stand in for a stream the device can't play.</param>
        /// <param name="isArchiveMode">The archive holds the main stream only.</param>
        public VideoStreamSelector(VideoStreamFormat mainStreamFormat, VideoStreamFormat alternativeStreamFormat,
            HashSet<VideoStreamFormat> availableFormats, bool isTranscodingAvailable, bool isArchiveMode)
        {
            _mainStreamFormat = mainStreamFormat;
            _alternativeStreamFormat = alternativeStreamFormat;
            _availableFormats = availableFormats;
            _isTranscodingAvailable = isTranscodingAvailable;
            _isArchiveMode = isArchiveMode;
        }

        /// <summary>
        /// High and maximum quality prefer the main stream, middle and automatic quality the
        /// alternative one; the first of them the device can play is taken. When it can play
        /// neither, the server transcodes to MJPEG (Mobile), or without transcoding the main stream
        /// is taken as it is.
        /// </summary>
        public VideoStreamInfo SelectStreamForStreamType(StreamType streamType)
        {
            foreach (var stream in GetCandidates(streamType))
            {
                if (stream.Format != VideoStreamFormat.NotSelected
                    && (_availableFormats == null || _availableFormats.Contains(stream.Format)))
                {
                    return stream;
                }
            }

            return _isTranscodingAvailable
                ? new VideoStreamInfo(StreamType.Mobile, VideoStreamFormat.MJPEG)
                : new VideoStreamInfo(StreamType.Main, _mainStreamFormat);
        }

        private IEnumerable<VideoStreamInfo> GetCandidates(StreamType streamType)
        {
            var main = new VideoStreamInfo(StreamType.Main, _mainStreamFormat);
            var alternative = new VideoStreamInfo(StreamType.Alternative, _alternativeStreamFormat);
            if (streamType == StreamType.Mobile)
            {
                yield break;
            }

            if (_isArchiveMode)
            {
                yield return main;
                yield break;
            }

            var alternativeFirst = streamType == StreamType.midres || streamType == StreamType.autoqua
                || streamType == StreamType.Alternative;
            yield return alternativeFirst ? alternative : main;
            yield return alternativeFirst ? main : alternative;
        }
    }
}
