/*
 * State of the visible timeline: the time span on screen, the fragments drawn, and the span-length
 * limits the presenter reads.
 */
using System;
using System.Collections.Generic;
using Core.Helpers.ArchiveTimeline.ArchiveFragments;

namespace Core.Helpers.ArchiveTimeline.Model
{
    public class TimelineModel
    {
        #region Properties

        /// <summary>
        /// The presenter replaces this list whole, not element by element, when a load finishes or
        /// the view appears.
        /// </summary>
        public List<ArchiveFragment> Fragments { get; set; }

        public DateTime LastDrawnFragmentsTimestamp { get; set; }

        public DateTime FromTime { get; set; }

        public DateTime ToTime { get; set; }

        public TimeSpan TimeScale => ToTime - FromTime;

        /// <summary>
        /// Exclusive pinch limits in milliseconds; the maximum is also the span used when the
        /// presenter centres the timeline on a time.
        /// </summary>
        public double MinimumTimeScaleInMs { get; }
        public double MaximumTimeScaleInMs { get; }

        #endregion

        #region .Ctor

        public TimelineModel(double minimumTimeScaleInMs,
                             double maximumTimeScaleInMs,
                             DateTime fromTime,
                             DateTime toTime)
        {
            LastDrawnFragmentsTimestamp = DateTime.MinValue;

            MinimumTimeScaleInMs = minimumTimeScaleInMs;
            MaximumTimeScaleInMs = maximumTimeScaleInMs;
            FromTime = fromTime;
            ToTime = toTime;
            Fragments = new List<ArchiveFragment>();

        }

        #endregion
    }
}
