/*
 * A video surface container with pinch zoom. A nested scale listener reports each gesture's
 * running factor, and the display combines it with the zoom left by earlier gestures to resize the
 * surface view's layout parameters around the center. DispatchTouchEvent hands each touch to the
 * scale and plain gesture detectors before normal dispatch, so children still receive it. SetState
 * toggles the loading spinner over the surface and clears the surface background once streaming
 * starts.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Helpers.NativeMultipictureCompatibility;
using Brirarel.UIControls.Containers;
using Brirarel.Util;

namespace Brirarel.Views.VideoPlayer
{
    public class H264VideoDisplay : FrameLayout
    {
        private ScaleGestureDetector _gestureDetector;
        private GestureDetector _detector;
        /// <summary>
        /// Total zoom across gestures; the gesture start factor saves it when each gesture begins,
        /// so that gesture's factor multiplies from there.
        /// </summary>
        private float _scaleFactor = 1f;
        private float _gestureStartFactor = 1f;
        /// <summary>
        /// The surface size at zoom 1, captured on the first scale callback while these are still
        /// zero and not updated afterwards.
        /// </summary>
        private int _baseWidth;
        private int _baseHeight;
        
        public H264SurfaceView SurfaceView { get; private set; }
        public ProgressBar LoadingIndicator { get; private set; }
        
        /// <summary>
        /// Starts as Play, so a first SetState(Play) is skipped; the spinner is already visible by
        /// default at that point.
        /// </summary>
        private PlayerState _currentState = PlayerState.Play;

        public H264VideoDisplay(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) => Initialize();
        public H264VideoDisplay(Context context) : base(context) => Initialize();
        public H264VideoDisplay(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize();
        public H264VideoDisplay(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Initialize();
        
        /// <summary>
        /// States other than Play and Stream still become the current state but change no view.
        /// </summary>
        public void SetState(PlayerState state)
        {
            if (_currentState == state)
                return;

            _currentState = state;

            switch (state)
            {
                case PlayerState.Play:
                    LoadingIndicator.Visibility = ViewStates.Visible;
                    break;
                case PlayerState.Stream:
                    LoadingIndicator.Visibility = ViewStates.Invisible;
                    // Replaces the background color set in Initialize so the decoded video shows
                    // without it.
                    SurfaceView.SetBackgroundColor(Color.Transparent);
                    break;
            }
        }
        
        /// <summary>
        /// The detector results are ignored, so the event always goes on to normal dispatch as
        /// well.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            _gestureDetector.OnTouchEvent(e);
            _detector.OnTouchEvent(e);
            return base.DispatchTouchEvent(e);
        }
        
        private void Initialize()
        {
            var listener = new ScaleListener();
            
            // The new size is taken from the surface's size before any zoom, times the total factor
            // across gestures, kept within the same 0.1 to 5.0 range.
            listener.OnScaleStarted += () => _gestureStartFactor = _scaleFactor;
            listener.OnScalePerformed += f =>
            {
                if (_baseWidth == 0 || _baseHeight == 0)
                {
                    _baseWidth = SurfaceView.Width;
                    _baseHeight = SurfaceView.Height;
                }
                // Example: after an earlier gesture left 2.0, a gesture whose running factor is
                // 1.5 gives 3.0, and a 400 by 300 base becomes 1200 by 900; a running factor of
                // 3.0 would give 6.0, capped at 5.0.
                _scaleFactor = Math.Max(0.1f, Math.Min(_gestureStartFactor * f, 5.0f));
                // A new params object replaces the old one each time, and the int cast drops
                // fractions of a pixel.
                SurfaceView.LayoutParameters = new LayoutParams(
                    (int)(_baseWidth * _scaleFactor), (int)(_baseHeight * _scaleFactor))
                {
                    Gravity = GravityFlags.Center
                };
            };
            
            _gestureDetector = new ScaleGestureDetector(Context, listener);
            _detector = new GestureDetector(Context, new ScrollListener());

            var surfaceView = new H264SurfaceView(Context);
            // Wrap content lets the surface take its own size before any zoom, centered in this
            // layout.
            var surfaceViewLayoutParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            surfaceView.LayoutParameters = surfaceViewLayoutParams;
            surfaceView.SetBackgroundColor(AndroidColorUtils.GetColorFromResources(Context, Resource.Color.surface_view_color));
            
            var loadingIndicator = new ProgressBar(Context);
            var loadingIndicatorParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            loadingIndicator.LayoutParameters = loadingIndicatorParams;
            loadingIndicator.IndeterminateDrawable.SetColorFilter(Color.LightGray, PorterDuff.Mode.Multiply);
            
            SurfaceView = surfaceView;
            LoadingIndicator = loadingIndicator;
            
            AddView(SurfaceView);
            // Added after the surface so the spinner draws on top of it.
            AddView(LoadingIndicator);
        }

        class ScaleListener : Java.Lang.Object, ScaleGestureDetector.IOnScaleGestureListener
        {
            /// <summary>
            /// Running product of the detector's factors within one gesture; OnScaleEnd resets it
            /// to 1.
            /// </summary>
            private float _scaleFactor = 1f;

            public event Action<float> OnScalePerformed;
            public event Action OnScaleStarted;
            
            public bool OnScale(ScaleGestureDetector detector)
            {
                _scaleFactor *= detector.ScaleFactor;
                // The clamp only bounds the running factor of one gesture; the display combines
                // it with earlier gestures and bounds the total itself.
                _scaleFactor = Math.Max(0.1f, Math.Min(_scaleFactor, 5.0f));
                OnScalePerformed?.Invoke(_scaleFactor);
                return true;
            }

            /// <summary>
            /// Returning true lets the detector go on to send OnScale events for this gesture.
            /// </summary>
            public bool OnScaleBegin(ScaleGestureDetector detector)
            {
                OnScaleStarted?.Invoke();
                return true;
            }

            public void OnScaleEnd(ScaleGestureDetector detector) => _scaleFactor = 1f;
        }
        
        /// <summary>
        /// Returns the base result, which for SimpleOnGestureListener does not consume the scroll.
        /// </summary>
        class ScrollListener : GestureDetector.SimpleOnGestureListener
        {
            public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
            {
                return base.OnScroll(e1, e2, distanceX, distanceY);
            }
        }
    }
}
