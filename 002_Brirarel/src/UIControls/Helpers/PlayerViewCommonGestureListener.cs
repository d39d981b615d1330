/*
 * Converts scroll and confirmed single-tap gestures into plain events. Scroll distances are passed
 * on as they are, and taps are reported in raw screen coordinates. Each override returns the base
 * result, so the events are raised without claiming the gesture.
 */
using System;
using Android.Graphics;
using Android.Views;

namespace Brirarel.UIControls.Helpers
{
    public class PlayerViewCommonGestureListener : GestureDetector.SimpleOnGestureListener
    {
        public event Action<float, float> ScrollPerformed;
        public event Action<PointF> SingleTapConfirmed;

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            RaiseScrollPerformed(distanceX, distanceY);
            return base.OnScroll(e1, e2, distanceX, distanceY);
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            // RawX and RawY are screen coordinates, not coordinates within the view.
            RaiseSingleTapConfirmed(new PointF(e.RawX, e.RawY));
            return base.OnSingleTapConfirmed(e);
        }

        private void RaiseScrollPerformed(float dx, float dy)
        {
            ScrollPerformed?.Invoke(dx, dy);
        }

        private void RaiseSingleTapConfirmed(PointF position)
        {
            SingleTapConfirmed?.Invoke(position);
        }
    }
}
