/*
 * Routes touches on a video player view. A supplied tap detector gets each event first, and only
 * events it does not consume reach a scale detector. That detector's listener forwards the pinch
 * focus and factor to the ZoomableView set through SetZoomableView.
 */
using System;
using Android.Content;
using Android.Views;
using Manager;
using Brirarel.Views.Zoom;

namespace Brirarel.Views.VideoPlayer
{
    public class VideoPlayerScaleGestureListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        public ZoomableView View { get; set; }
        
        public override bool OnScale(ScaleGestureDetector detector)
        {
            // With no view attached, the gesture is still reported as handled and nothing is
            // forwarded.
            if (View == null)
            {
                return true;
            }

            var focusX = detector.FocusX;
            // Y is offset by the view's CurrentPosition.Y, while X passes through unchanged.
            var focusY = detector.FocusY - View.CurrentPosition.Y;
            var scaleFactor = detector.ScaleFactor;
            
            View.ProcessScaleGesture(focusX, focusY, scaleFactor);

            return true;
        }
    }

    public class VideoPlayerViewTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        readonly GestureDetector _tapGestureDetector;
        readonly ScaleGestureDetector _scaleGestureDetector;
        readonly VideoPlayerScaleGestureListener _scaleGestureListener;

        public VideoPlayerViewTouchListener(Context context, GestureDetector tapGestureDetector)
        {
            _tapGestureDetector = tapGestureDetector;
            
            _scaleGestureListener = new VideoPlayerScaleGestureListener();
            _scaleGestureDetector = new ScaleGestureDetector(context, _scaleGestureListener);
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            try
            {
                // An event the tap detector consumes is never fed to the scale detector.
                if (_tapGestureDetector.OnTouchEvent(e))
                {
                    return true;
                }
                
                return _scaleGestureDetector.OnTouchEvent(e);
            }
            catch (ObjectDisposedException exception)
            {
                // A disposed detector wrapper throws ObjectDisposedException. It is logged here,
                // and the touch is reported as not handled instead of the exception propagating.
                AndroidApplicationManager.Log
                    .LogError(exception, "d7f2f511-16a8-4941-b2b9-e2ac11dd2fc2", "Объект детектора жестов очищен", false);
                return false;
            }
        }

        /// <summary>
        /// Can be swapped at any time; passing null stops forwarding scale gestures.
        /// </summary>
        public void SetZoomableView(ZoomableView view)
        {
            _scaleGestureListener.View = view;
        }
    }
}
