/*
 * A plain view with a red background that TimelineView moves horizontally to mark the current
 * playback time on the archive strip. Each constructor, whether the view is created in code or
 * inflated from a layout, runs the same setup.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Brirarel.Views.ArchiveTimeline
{
    public class PositionIndicatorView : View
    {
        public PositionIndicatorView(Context context) : base(context)
        {
            Initialize();
        }

        public PositionIndicatorView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public PositionIndicatorView(Context context, IAttributeSet attrs, int defStyle) :
            base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            SetBackgroundColor(Color.Red);
        }
    }
}
