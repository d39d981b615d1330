/*
 * Event data for one frame: its timestamp, resolution and stream format.
 */
using System;
using Common.Helpers;
using Core.Helpers.Storage;

namespace Core.Helpers.VideoPlayer
{
    public class FrameMetaInfoEventArgs : EventArgs
    {
        public FrameMetaInfoEventArgs(DateTime frameTimestamp, Resolution frameResolution, VideoStreamFormat frameVideoStreamFormat)
        {
            FrameTimestamp = frameTimestamp;
            FrameResolution = frameResolution;
            FrameVideoStreamFormat = frameVideoStreamFormat;
        }
        
        /// <summary>
        /// For when only the time is known; the format is set to NotSelected and the resolution to
        /// 0 by 0 rather than being left unset.
        /// </summary>
        public FrameMetaInfoEventArgs(DateTime frameTimestamp)
        {
            FrameTimestamp = frameTimestamp;
            FrameVideoStreamFormat = VideoStreamFormat.NotSelected;
            FrameResolution = new Resolution(0, 0);
        }

        public DateTime FrameTimestamp { get; }
        public Resolution FrameResolution { get; }
        public VideoStreamFormat FrameVideoStreamFormat { get; }
    }
}
