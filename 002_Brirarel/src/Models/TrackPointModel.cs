/*
 * Relays track point touch callbacks as StartMoving, Move and Stop events and tracks whether a
 * single-finger drag is in progress. CalculateNormOffset turns a touch position into an offset
 * from the parent view's center. The offset is clamped to a circle of radius _maxOffset.
 */
using Android.Views;
using Brirarel.Interfaces;
using System;
using System.Drawing;

namespace Brirarel.Models
{
    public class TrackPointModel : ITouchListener
    {
        private double _maxOffset;

        public event Action<MotionEvent> StartMoving;
        public event Action<Point> Move;
        public event Action Stop;

        public bool IsTrackPointDragging { get; private set; }

        public TrackPointModel(double maxOffset)
        {
            _maxOffset = maxOffset;
        }

        public void SetMaxOffset(double maxOffset)
        {
            _maxOffset = maxOffset;
        }

        /// <summary>
        /// Uses raw screen coordinates, so parentViewCenter must be in screen coordinates too.
        /// Example: with a maximum of 100, the offset (300, 400) has length 500, giving factor 0.2
        /// and result (60, 80). The int casts truncate toward zero.
        /// </summary>
        public Point CalculateNormOffset(MotionEvent e, PointF parentViewCenter)
        {
            float offsetX = e.RawX - parentViewCenter.X;
            float offsetY = e.RawY - parentViewCenter.Y;
            double normKoef = CalculateNormKoef(offsetX, offsetY, _maxOffset);
            return new Point((int) (offsetX * normKoef), (int) (offsetY * normKoef));
        }

        private static double CalculateNormKoef(float offsetX, float offsetY, double maxOffset)
        {
            double maxDeviation = Math.Sqrt(Math.Pow(offsetX, 2) + Math.Pow(offsetY, 2));

            // Inside the circle the offset is kept unchanged, which also avoids dividing by zero
            // at the center.
            if (maxDeviation <= maxOffset)
            {
                return 1;
            }

            return maxOffset / maxDeviation;
        }

        void ITouchListener.TrackPointStartedMoving(MotionEvent e)
        {
            // A multi-touch start still raises StartMoving but leaves the flag false.
            IsTrackPointDragging = e.PointerCount == 1;
            StartMoving?.Invoke(e);
        }

        void ITouchListener.TrackPointMoved(Point offset)
        {
            // The offset is passed on unchanged; clamping happens only in CalculateNormOffset.
            Move?.Invoke(offset);
        }

        void ITouchListener.TrackPointFinishedMoving()
        {
            IsTrackPointDragging = false;
            Stop?.Invoke();
        }
    }
}
