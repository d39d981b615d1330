/*
 * Decides which of a camera's streams to play: Main, Alternative or Mobile. It weighs which
 * configured stream is H.264, whether the caller can decode each stream, and whether the subclass
 * reports the H.264 codec through IsH264CodecContains. Choose stores its pick, and
 * GetSelectedStream and GetSelectedStreamFormat later read it.
 */
namespace Common.Util
{
    public abstract class BaseVideoStreamSelector
    {
        private readonly Helpers.VideoStreamFormat _mainStreamType;
        private readonly Helpers.VideoStreamFormat _altStreamType;
        /// <summary>
        /// Holds default(Helpers.StreamType) until Choose is first called.
        /// </summary>
        private Helpers.StreamType _selectedStream;

        protected BaseVideoStreamSelector(Helpers.VideoStreamFormat mainStreamType, Helpers.VideoStreamFormat altStreamType)
        {
            _mainStreamType = mainStreamType;
            _altStreamType = altStreamType;
        }

        /// <summary>
        /// Check if h264 codec exists in your module
        /// </summary>
        /// <returns>Check if h264 codec exists in your module</returns>
        public abstract bool IsH264CodecContains();

        /// <summary>
        /// Choose a stream type
        /// </summary>
        /// <returns>Selected stream type</returns>
        public virtual Helpers.StreamType Choose(bool possibleToDecodeMainStream = true, bool possibleToDecodeAltStream = true)
        {
            _selectedStream = ChooseStream(possibleToDecodeMainStream, possibleToDecodeAltStream);
            return _selectedStream;
        }

        /// <summary>
        /// Get stream type previously selected by selector
        /// </summary>
        public Helpers.StreamType GetSelectedStream()
        {
            return _selectedStream;
        }

        /// <summary>
        /// Checks if possible to switch over two stream 
        /// </summary>
        public bool CanSwithVideoStream()
        {
            // Needs the codec and at least one H.264 stream; the other stream's format does not
            // matter.
            return (_mainStreamType == Helpers.VideoStreamFormat.H264 || _altStreamType == Helpers.VideoStreamFormat.H264) && IsH264CodecContains();
        }

        public Helpers.VideoStreamFormat GetSelectedStreamFormat()
        {
            switch (_selectedStream)
            {
                case Helpers.StreamType.Main:
                    return _mainStreamType;
                case Helpers.StreamType.Alternative:
                    return _altStreamType;
                case Helpers.StreamType.Mobile:
                    // Mobile is reported as MJPEG whatever the two configured formats are.
                    return Helpers.VideoStreamFormat.MJPEG;
                default:
                    return Helpers.VideoStreamFormat.NotSelected;
            }
        }

        /// <summary>
        /// Checks run in order, and the first match wins. Example: main MJPEG, alt H.264, both
        /// decodable: main is not H.264, so the alt check gives Alternative.
        /// </summary>
        private Helpers.StreamType ChooseStream(bool possibleToDecodeMainStream = true, bool possibleToDecodeAltStream = true)
        {
            // Without the codec, neither flag matters.
            if (!IsH264CodecContains())
            {
                return Helpers.StreamType.Mobile;
            }

            if (possibleToDecodeMainStream && _mainStreamType == Helpers.VideoStreamFormat.H264)
            {
                return Helpers.StreamType.Main;
            }

            if (possibleToDecodeAltStream)
            {
                // A decodable alternative that is not H.264 still falls back to Mobile.
                if (_altStreamType != Helpers.VideoStreamFormat.H264)
                {
                    return Helpers.StreamType.Mobile;
                }

                return Helpers.StreamType.Alternative;
            }

            return Helpers.StreamType.Mobile;
        }
    }
}
