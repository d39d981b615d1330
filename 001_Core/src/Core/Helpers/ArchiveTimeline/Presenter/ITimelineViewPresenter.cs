/*
 * Presenter contract for the archive timeline. It sets time borders and positions, scrolls, shows
 * or hides the timeline, and loads fragments by task type. It raises events when an archive time
 * is requested and when a long press begins or ends.
 */
using System;
using System.Threading.Tasks;

namespace Core.Helpers.ArchiveTimeline.Presenter {
  public interface ITimelineViewPresenter {
    event Action<DateTime> NewArchiveTimeRequested;
    event Action LongPressBegan;
    event Action<DateTime> LongPressEnded;

    void SetTimeBorders(DateTime fromTime, DateTime toTime);
    void SetPositionOnTimeline(DateTime position);

    void ScrollTimelineToTime(DateTime time);
    void SetPositionOfPositionIndicator(DateTime timestamp);
    void ChangeTimelineVisibility(bool visible);
    Task LoadAndShowFragmentsAsync(LoadFragmentsTaskType taskType);
  }
}
