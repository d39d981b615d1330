/*
 * Reports a screenshot as possible only for MJPEG, H.264 and JPEG streams; any other format
 * returns false.
 */
using Common.Helpers;

namespace Brirarel.Util.Extensions
{
    public static class VideoPlayingParamsExtensions
    {
        public static bool ScreenshotAvailable(this VideoPlayingParams videoPlayingParams)
        {
            return videoPlayingParams.VideoFormat == VideoStreamFormat.MJPEG ||
                   videoPlayingParams.VideoFormat == VideoStreamFormat.H264 ||
                   videoPlayingParams.VideoFormat == VideoStreamFormat.JPEG;
        }
    }
}
