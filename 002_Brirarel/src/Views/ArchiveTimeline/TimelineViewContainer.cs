/*
 * A layout that finds the timeline and its helper widgets by resource id, hides the time, loading
 * and neighbouring-date widgets, and hands them to the TimelineView. InitializeSubViews must run
 * after inflation and before the timeline scrolls or is touched, because TimelineView uses these
 * widgets in its scroll and long-press handlers.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Brirarel.Views.ArchiveTimeline
{
    public class TimelineViewContainer : RelativeLayout
    {
        public TimelineView TimelineView { get; set; }

        public TimelineViewContainer(Context context) : base(context)
        {
        }

        public TimelineViewContainer(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TimelineViewContainer(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs,
            defStyle)
        {
        }

        public void InitializeSubViews()
        {
            // TimelineView stays null until this runs, since no constructor calls it.
            TimelineView = FindViewById<TimelineView>(Resource.Id.timeline_view);
            var timeIndicatorTextView = FindViewById<TextView>(Resource.Id.time_indicator_text_view);
            var loadingIndicator = FindViewById<ProgressBar>(Resource.Id.loading_indicator_progress_bar);
            var currentDateTextView = FindViewById<TextView>(Resource.Id.current_date_text_view);
            var previousDateTextView = FindViewById<TextView>(Resource.Id.previous_date_text_view);
            var nextDateTextView = FindViewById<TextView>(Resource.Id.next_date_text_view);
            // The current-date label stays visible. The other widgets start hidden, and
            // TimelineView shows them for a long press, while loading, or near a day boundary.
            timeIndicatorTextView.Visibility = ViewStates.Invisible;
            loadingIndicator.Visibility = ViewStates.Invisible;
            previousDateTextView.Visibility = ViewStates.Invisible;
            nextDateTextView.Visibility = ViewStates.Invisible;
            TimelineView.LoadingIndicator = loadingIndicator;
            TimelineView.TimeTextView = timeIndicatorTextView;
            TimelineView.CurrentDateTextView = currentDateTextView;
            TimelineView.PreviousDateTextView = previousDateTextView;
            TimelineView.NextDateTextView = nextDateTextView;
        }
    }
}
