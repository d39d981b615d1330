/*
 * Holds display details of an output video frame: stream format, timestamp, size, width-to-height
 * ratio, average rendering interval and receiver id. Apart from the format, values are set through
 * separate setters after construction.
 */
using System;
using Common.Helpers;
using System.Drawing;

namespace Brirarel.Util
{
    public class OutputFrameInfo
    {
        public VideoStreamFormat VideoFormat { get; }
        public DateTime FrameTimeStamp { get; private set; }
        public double WidthHeightRatio { get; private set; }
        public Size FrameSize { get; private set; }
        public double AvgFramesRenderingInterval { get; private set; }
        public Guid ReceiverId { get; set; }

        public OutputFrameInfo(VideoStreamFormat format)
        {
            VideoFormat = format;
        }

        public void SetFrameTimeStamp(DateTime frameTimeStamp)
        {
            FrameTimeStamp = frameTimeStamp;
        }

        public void SetAvgFramesRenderingInterval(double avgFramesRenderingInterval)
        {
            AvgFramesRenderingInterval = avgFramesRenderingInterval;
        }

        /// <summary>
        /// This overload leaves WidthHeightRatio unchanged, unlike the Size overload.
        /// </summary>
        public void SetFrameSize(int w, int h)
        {
            FrameSize = new Size(w, h);
        }

        public void SetFrameSize(Size size)
        {
            FrameSize = size;
            // A 1280x720 size gives 1.777… A height of 0 gives infinity or NaN through double
            // division, not an exception.
            WidthHeightRatio = (double) size.Width/size.Height;
        }

        public void SetWidthOnHeightRatio(double ratio)
        {
            WidthHeightRatio = ratio;
        }

        public string GetVideoFormatName()
        {
            // Any format other than H264 is reported as "Mjpeg".
            return VideoFormat == VideoStreamFormat.H264
                    ? "H.264"
                    : "Mjpeg";
        }
    }
}
