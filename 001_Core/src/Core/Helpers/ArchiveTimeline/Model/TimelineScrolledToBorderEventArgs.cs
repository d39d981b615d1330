/*
 * Scroll direction at an edge and the time to show after shifting.
 */
using System;

namespace Core.Helpers.ArchiveTimeline.Model
{
    public class TimelineScrolledToBorderEventArgs
    {
        public ScrollDirection ScrollDirection { get; set; }

        public DateTime CurrentTime { get; set; }
    }
}
