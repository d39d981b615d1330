/*
 * Draggable knob of a Manipulator that follows a single finger and snaps back when released. A
 * down event records the raw touch point and lets TrackPointModel decide whether dragging starts.
 * Each single-pointer move asks the model for an offset, places the view at the centred position
 * plus that offset, and reports the offset to the model. Up or cancel ends the drag and restores
 * the centred layout. While Enable is false, touches are not consumed.
 */
using System.Drawing;
using Brirarel.UIControls;
using Android.Content;
using Android.Views;
using Android.Widget;
using Brirarel.Models;

namespace Brirarel.UIControls.Manipulators
{
    public class TrackPoint : ImageView, View.IOnTouchListener
    {
        public TrackPoint(Context c, ManipulatorViewParams viewParams) : base(c)
        {
            Model = new TrackPointModel(viewParams.TrackPointMaxOffset);
            LayoutParameters = new FrameLayout.LayoutParams(viewParams.TrackPointSize.Width, viewParams.TrackPointSize.Height, GravityFlags.Center);
            SetImageResource(viewParams.TrackPointImgId);
            SetOnTouchListener(this);
        }

        public TrackPointModel Model { get; }

        /// <summary>
        /// Defaults to false; Manipulator sets it to true after creating the knob.
        /// </summary>
        public bool Enable { get; set; }


        public void SetMaxOffset(double maxOffset)
        {
            Model.SetMaxOffset(maxOffset);
        }

        protected virtual int GetLocationX(Point offset)
        {
            var parentX = (Parent as Manipulator)?.LayoutParameters.Width;
            var trackPointX = LayoutParameters.Width;
            // Centres the knob in its parent and adds the offset: with a 648 px parent and a 259
            // px knob, x = 194 + offset.X. When the parent is not a Manipulator the result is 0.
            var locationX = parentX != null ? ((int)parentX - (int)trackPointX) / 2 + offset.X : 0;
            return (int)locationX;
        }

        protected virtual int GetLocationY(Point offset)
        {
            var parentY = (Parent as Manipulator)?.LayoutParameters.Height;
            var trackPointY = LayoutParameters.Height;
            var locationY = parentY != null ? ((int)parentY - (int)trackPointY) / 2 + offset.Y : 0;
            return (int)locationY;
        }

        #region IOnTouchListener

        bool View.IOnTouchListener.OnTouch(View v, MotionEvent e)
        {
            if (!Enable)
                return false;

            switch (e.ActionMasked)
            {
                case MotionEventActions.Down:
                    return TrackPointStartedMoving(e);
                case MotionEventActions.Move:
                    return TrackPointMoved(e);
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                    return TrackPointFinishedMoving();
                default:
                    return false;
            }
        }

        private PointF _trackPointCenter;
        private FrameLayout.LayoutParams _defaultLayoutParams;
        private bool TrackPointStartedMoving(MotionEvent e)
        {
            _trackPointCenter = new PointF(e.RawX, e.RawY);
            ((ITouchListener)Model).TrackPointStartedMoving(e);
            if (Model.IsTrackPointDragging)
            {
                // A fresh centred copy with no margins, taken only when a drag starts. It is used
                // to snap back and to size the view in SetNewLocation, which runs only while
                // dragging.
                _defaultLayoutParams = new FrameLayout.LayoutParams(LayoutParameters.Width, LayoutParameters.Height, GravityFlags.Center);
            }
            // Whether a drag started decides if the down event is consumed, and so whether the
            // following moves reach this listener.
            return Model.IsTrackPointDragging;
        }

        private bool TrackPointMoved(MotionEvent e)
        {
            var isTrackPointMoving = e.PointerCount == 1 && Model.IsTrackPointDragging;
            if (isTrackPointMoving)
            {
                var offset = Model.CalculateNormOffset(e, _trackPointCenter);
                var x = GetLocationX(offset);
                var y = GetLocationY(offset);
                SetNewLocation(x, y);

                ((ITouchListener)Model).TrackPointMoved(offset);
            }

            return isTrackPointMoving;
        }

        private bool TrackPointFinishedMoving()
        {
            var lastMoveState = Model.IsTrackPointDragging;
            ((ITouchListener)Model).TrackPointFinishedMoving();
            if (lastMoveState)
            {
                SetDefaultLoacation();
            }

            return lastMoveState;
        }
        private void SetDefaultLoacation()
        {
            // Replacing the params with margin-free centred ones lets gravity recentre the view on
            // later layout passes, and the Layout call moves it at once.
            LayoutParameters = _defaultLayoutParams;
            Layout(_defaultLayoutParams.LeftMargin, _defaultLayoutParams.TopMargin,
                   _defaultLayoutParams.LeftMargin + _defaultLayoutParams.Width, _defaultLayoutParams.TopMargin + _defaultLayoutParams.Height);
        }
        private void SetNewLocation(int x, int y)
        {
            // Margins are written into the current params in place so the position survives a
            // relayout, while Layout applies it immediately.
            var newLocation = (FrameLayout.LayoutParams)LayoutParameters;
            newLocation.LeftMargin = x;
            newLocation.TopMargin = y;
            Layout(x, y, x + _defaultLayoutParams.Width, y + _defaultLayoutParams.Height);
        }

        #endregion
    }
}
