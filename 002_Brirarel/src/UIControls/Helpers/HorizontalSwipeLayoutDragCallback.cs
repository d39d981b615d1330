/*
 * Drives the swipe-to-reveal motion of a HorizontalSwipeLayout through a ViewDragHelper, letting
 * only the layout's OuterView move sideways between 0 and HorizontalMoveRange. Position updates
 * are written back into the layout's DraggingBorderPosition, which the drag-state and release
 * handlers read to decide whether the row ends open or closed. On release the row either records
 * an end it already reached or settles toward a destination chosen from fling speed and the share
 * of the range travelled.
 */
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Java.Lang;

namespace Brirarel.UIControls.Helpers
{
    public class HorizontalSwipeLayoutDragCallback : ViewDragHelper.Callback
    {
        /// <summary>
        /// Fling speeds, in the pixels per second ViewDragHelper reports, above which a release
        /// opens (200) or closes (100) the row whatever its position.
        /// </summary>
        private const double AutoOpenSpeedLimit = 200.0;
        private const double AutoCloseSpeedLimit = 100.0;

        private readonly Views.HorizontalSwipeLayout _swipeLayout;

        public HorizontalSwipeLayoutDragCallback(Views.HorizontalSwipeLayout swipeLayout)
        {
            _swipeLayout = swipeLayout;
        }

        /// <summary>
        /// Capture is refused while EnableSwipe is false, which is how other code freezes swiping,
        /// and for any child other than OuterView.
        /// </summary>
        public override bool TryCaptureView(View child, int pointerId)
        {
            return _swipeLayout.EnableSwipe && child == _swipeLayout.OuterView;
        }

        /// <summary>
        /// The result always lies between HorizontalMoveRange and 0, so motion is possible only
        /// when the range is zero or negative. With a range of -300, left -350 gives -300 and left
        /// 40 gives 0.
        /// </summary>
        public override int ClampViewPositionHorizontal(View child, int left, int dx)
        {
            return Math.Min(Math.Max(left, _swipeLayout.HorizontalMoveRange), 0);
        }

        public override void OnViewDragStateChanged(int state)
        {
            // Repeats of the stored state are ignored. DraggingState is written last, so the
            // checks below still compare against the previous state.
            if (state == _swipeLayout.DraggingState)
                return;

            if (_swipeLayout.IsMoving() && state == ViewDragHelper.StateIdle)
            {
                // Becoming idle exactly at 0 or exactly at the range fixes the outcome. Any
                // position in between leaves IsOpen as it is.
                if (_swipeLayout.DraggingBorderPosition == 0)
                {
                    _swipeLayout.StopDraggingToClose();
                }
                else if (_swipeLayout.DraggingBorderPosition == _swipeLayout.HorizontalMoveRange)
                {
                    _swipeLayout.IsOpen = true;
                }
            }

            if (state == ViewDragHelper.StateDragging)
            {
                _swipeLayout.StartDragging();
            }

            _swipeLayout.DraggingState = state;
        }

        /// <summary>
        /// The clamped left edge becomes the layout's DraggingBorderPosition, the value every other
        /// handler here judges the row by.
        /// </summary>
        public override void OnViewPositionChanged(View changedView, int left, int top, int dx, int dy)
        {
            _swipeLayout.DraggingBorderPosition = left;
        }

        public override void OnViewReleased(View releasedChild, float xvel, float yvel)
        {
            var settleRange = _swipeLayout.HorizontalMoveRange;

            // A row released exactly at an end needs no settle animation, so only IsOpen is
            // updated.
            if (_swipeLayout.DraggingBorderPosition == 0)
            {
                _swipeLayout.IsOpen = false; 
                return;
            }

            if (_swipeLayout.DraggingBorderPosition == settleRange)
            {
                _swipeLayout.IsOpen = true;
                return;
            }

            var finalXPosition = GetOuterViewSettleDestination(xvel);

            // SettleCapturedViewAt returns true while motion remains. IsOpen is set to the target
            // at once, and the redraw request keeps the settle running on later frames.
            if (_swipeLayout.DragHelper.SettleCapturedViewAt(finalXPosition, 0))
            {
                _swipeLayout.IsOpen = finalXPosition != 0;
                ViewCompat.PostInvalidateOnAnimation(_swipeLayout);
            }
        }
        
        /// <summary>
        /// Keeps the current state unless a fling or the position calls for a change. With a range
        /// of -300, an open row released right of -240 (more than a fifth of the way back) closes.
        /// A closed row released left of -60 opens.
        /// </summary>
        private int GetOuterViewSettleDestination(float xVelocity)
        {
            var isWasOpen = _swipeLayout.IsOpen;
            var absoluteXVelocity = Math.Abs(xVelocity);

            var xPosition = _swipeLayout.DraggingBorderPosition;
            var horizontalRange = _swipeLayout.HorizontalMoveRange;

            var destinationPosition = isWasOpen ? horizontalRange : 0;

            if (isWasOpen)
            {
                // A fast fling toward 0 (positive velocity) closes an open row.
                if (xVelocity > 0 && absoluteXVelocity > AutoCloseSpeedLimit)
                    destinationPosition = 0;

                if (xPosition > horizontalRange - horizontalRange / 5)
                    destinationPosition = 0;
            }
            else
            {
                if (xVelocity < 0 && absoluteXVelocity > AutoOpenSpeedLimit)
                    destinationPosition = horizontalRange;

                if (xPosition < horizontalRange / 5)
                    destinationPosition = horizontalRange;
            }

            return destinationPosition;
        }
    }
}
