/*
 * Lets cells of a MultipictureView be dragged freely with a ViewDragHelper and reports where each
 * drag began. Capturing a MultipictureCell records its X and Y and raises CellCaptured. Releasing
 * it raises CellReleased with the same starting point, so subscribers can compare it with where
 * the cell ended up. Drag state changes are copied into the view's DraggingState.
 */
using System;
using Android.Support.V4.Widget;
using Android.Views;
using Brirarel.Models;
using Brirarel.Views.Multipicture;

namespace Brirarel.UIControls.Helpers
{
    public class MultipictureDragCallback : ViewDragHelper.Callback
    {
        private readonly MultipictureView _multipictureView;

        /// <summary>
        /// Start position of the last captured cell. It is kept between drags and reused by the
        /// release event.
        /// </summary>
        private float _initialX;
        private float _initialY;

        public event EventHandler<MultipictureCellDraggingEventArgs> CellCaptured;
        public event EventHandler<MultipictureCellDraggingEventArgs> CellReleased;

        /// <summary>
        /// When false, no new drag can start. A drag already in progress is not affected.
        /// </summary>
        public bool DraggingEnabled { get; set; } = true;

        public MultipictureDragCallback(MultipictureView multipictureView)
        {
            _multipictureView = multipictureView;
        }

        /// <summary>
        /// Only MultipictureCell children can be picked up. Any other child stays in place.
        /// </summary>
        public override bool TryCaptureView(View child, int pointerId)
        {
            if (!DraggingEnabled || !(child is MultipictureCell))
                return false;
                        
            return true;
        }

        public override void OnViewDragStateChanged(int state)
        {
            base.OnViewDragStateChanged(state);
            _multipictureView.DraggingState = state;
        }

        /// <summary>
        /// Both clamps return the proposed position unchanged, so a cell can move anywhere, even
        /// outside the view's bounds.
        /// </summary>
        public override int ClampViewPositionHorizontal(View child, int left, int dx)
        {
            return left;
        }

        public override int ClampViewPositionVertical(View child, int top, int dy)
        {
            return top; 
        }

        public override void OnViewReleased(View releasedChild, float xvel, float yvel)
        {
            base.OnViewReleased(releasedChild, xvel, yvel);

            if (releasedChild is MultipictureCell cell)
            {
                RaiseCellReleased(cell);
            }
        }

        public override void OnViewCaptured(View capturedChild, int activePointerId)
        {
            base.OnViewCaptured(capturedChild, activePointerId);

            if (capturedChild is MultipictureCell cell)
            {
                // Read before CellCaptured is raised, so subscribers always get this drag's
                // starting point.
                _initialX = cell.GetX();
                _initialY = cell.GetY();

                RaiseCellCaptured(cell);
            }
        }

        private void RaiseCellCaptured(MultipictureCell cell)
        {
            CellCaptured?.Invoke(this, new MultipictureCellDraggingEventArgs(cell, _initialX, _initialY));
        }

        private void RaiseCellReleased(MultipictureCell cell)
        {
            CellReleased?.Invoke(this, new MultipictureCellDraggingEventArgs(cell, _initialX, _initialY));
        }
    }
}
