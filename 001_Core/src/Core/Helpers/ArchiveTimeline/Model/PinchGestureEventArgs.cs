/*
 * Pinch data: the span is divided by ScaleFactor, and Location is an x offset in pixels.
 */
using System;

namespace Core.Helpers.ArchiveTimeline.Model
{
    public class PinchGestureEventArgs : EventArgs
    {
        public double ScaleFactor { get; set; }
        public double Location { get; set; }
    }
}
