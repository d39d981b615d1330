/*
 * View contract for the archive timeline. Through events it reports taps, scrolls, long presses,
 * pinches and reaching a border. Its caller gives it fragments, time borders, the position
 * indicator time, the loading state and visibility. GetCurrentPosition and
 * IsPositionIndicatorGoneFromScreen let the caller read back where the timeline stands and whether
 * the indicator is off screen.
 */
using System;
using System.Collections.Generic;
using Core.Helpers.ArchiveTimeline.ArchiveFragments;
using Core.Helpers.ArchiveTimeline.Model;

namespace Core.Helpers.ArchiveTimeline.View {
  public interface ITimelineView {
    event Action<DateTime> Tapped;
    event Action OnScrolled;
    event Action LongPressBegan;
    event Action<DateTime> LongPressEnded;
    event Action PinchGestureEnded;
    event EventHandler<PinchGestureEventArgs> PinchGestureRecognized;
    event EventHandler<TimelineScrolledToBorderEventArgs> TimelineScrolledToBorder;

    /// <summary>
    /// The width is a double, so pixel values here may carry fractions.
    /// </summary>
    double WidthInPixels { get; }
    bool IsPositionIndicatorGoneFromScreen();

    void ShowFragments(List<ArchiveFragment> fragments);
    /// <summary>
    /// By default the given time is scrolled to the centre; animated false keeps it off-centre.
    /// </summary>
    void ScrollToPosition(DateTime time, bool animated = true);
    void UpdateTimeBorders(DateTime fromTime, DateTime toTime);
    void UpdatePositionIndicator(DateTime time);
    void ChangeLoadingIndicatorState(LoadingIndicatorState state);
    void ChangeVisibility(bool visible);
    DateTime GetCurrentPosition();
  }
}
