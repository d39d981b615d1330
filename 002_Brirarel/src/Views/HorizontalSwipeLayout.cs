/*
 * A RelativeLayout with a hidden inner view and an outer view that moves sideways. Touch events
 * over either view are intercepted and fed to a gesture detector, which reports taps. Events over
 * the outer view, or any event while a drag is running, also go to a ViewDragHelper, and
 * ComputeScroll keeps its settling animation going. DraggingState, DraggingBorderPosition and
 * IsOpen are public and are never changed here after setup, so other code such as the drag
 * callback keeps them current.
 */
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Brirarel.UIControls.Helpers;
using System;
using static Android.Support.V4.View.ViewPager;

namespace Brirarel.Views
{
    public class HorizontalSwipeLayout : RelativeLayout, GestureDetector.IOnGestureListener
    {
        /// <summary>
        /// Created in Initialize from every constructor, so it exists before any touch arrives.
        /// </summary>
        private GestureDetectorCompat _detector;

        /// <summary>
        /// Null until OnFinishInflate runs, so a layout that is never inflated has no drag helper.
        /// </summary>
        public ViewDragHelper DragHelper { get; private set; }
        public int DraggingState { get; set; }

        public View HiddenInnerView { get; set; }
        public View OuterView { get; set; }
        public int DraggingBorderPosition { get; set; }

        public int HorizontalMoveRange { get; set; }
        public event EventHandler OuterViewTapped;

        public bool IsOpen { get; set; }
        public bool EnableSwipe { get; set; }
        public bool IsCollapsed { get; set; }

        public HorizontalSwipeLayout(Context context) :
            base(context)
        {
            Initialize();
        }

        public HorizontalSwipeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public void StartDragging() { } 
        public void StopDraggingToClose() { }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // The hidden view always claims its events; the outer view claims them only while
            // collapsed, and all other events go on to the children.
            if (IsViewTarget(ev, HiddenInnerView))
            {
                return true;
            }
            if (IsViewTarget(ev, OuterView) && IsCollapsed)
            {
                return true;
            }
            return false;
        }
        
        public override bool OnTouchEvent(MotionEvent e)
        {
            try
            {
                // The detector sees every event first, so taps are still detected even when the
                // drag helper does not take the event.
                _detector.OnTouchEvent(e);
                if (IsViewTarget(e, OuterView) || IsMoving())
                {
                    DragHelper.ProcessTouchEvent(e);
                    return true;
                }
            }
            catch (Exception)
            { }

            // Also reached when the drag code throws, because the exception is swallowed and the
            // event goes to the base handling.
            return base.OnTouchEvent(e);
        }
        
        public override void ComputeScroll()
        {
            try
            {
                // ContinueSettling returns true while the settle animation is still moving.
                // Posting an invalidate then causes another ComputeScroll on the next frame, and
                // this repeats until the view comes to rest.
                if (DragHelper.ContinueSettling(true))
                {
                    ViewCompat.PostInvalidateOnAnimation(this);
                }
            }
            catch (Exception)
            { }
        }
        
        public bool IsMoving()
        {
            return DraggingState == ViewDragHelper.StateDragging ||
                DraggingState == ViewDragHelper.StateSettling;
        }
        
        protected override void OnFinishInflate()
        {
            // Sensitivity 1f is the helper's normal touch slop.
            DragHelper = ViewDragHelper.Create(this, 1f, new HorizontalSwipeLayoutDragCallback(this));
            IsOpen = false;
            EnableSwipe = true;
            base.OnFinishInflate();
        }
        
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            // HiddenInnerView must be assigned before the first layout pass, or this throws. The
            // move range uses the height, negated: for h = 120 the range is -120.
            HiddenInnerView.LayoutParameters.Height = h;
            HorizontalMoveRange = -h;
            base.OnSizeChanged(w, h, oldw, oldh);
        }
        
        private bool IsViewTarget(MotionEvent ev, View view)
        {
            // Only the horizontal position is checked, against exclusive bounds. For a view at
            // screen x 100 with width 200, a touch at raw x 101 to 299 counts, while 100 and 300
            // do not; the vertical position is ignored.
            int[] outerRect = new int[2];
            view.GetLocationOnScreen(outerRect);
            int left = outerRect[0];
            int right = outerRect[0] + view.MeasuredWidth;
            int eventX = ((int)ev.RawX);
            return eventX > left && eventX < right;
        }
        
        private void Initialize()
        {
            IsCollapsed = true;
            IsOpen = false;
            EnableSwipe = true;
            DraggingState = ViewDragHelper.StateIdle;
            _detector = new GestureDetectorCompat(Context, this);
        }
        
        private void RaiseOuterViewTapped()
        {
            // The event fires only when the layout is closed and the border is at position 0.
            if (IsOpen || DraggingBorderPosition != 0)
            {
                return;
            }
            OuterViewTapped?.Invoke(this, EventArgs.Empty);
        }

        public bool OnDown(MotionEvent e)
        {
            return true;
        }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            return true;
        }

        public void OnLongPress(MotionEvent e)
        {
        }

        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            return true;
        }

        public void OnShowPress(MotionEvent e)
        {
        }

        public bool OnSingleTapUp(MotionEvent e)
        {
            // A tap anywhere in this layout that reaches the detector gets here; there is no check
            // for the outer view.
            RaiseOuterViewTapped();
            return true;
        }
    }
}
