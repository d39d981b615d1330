/*
 * Shows a video stream as a series of bitmaps in an image view that fills the layout, with a
 * loading spinner drawn above it. Each frame passed to ShowFrame replaces the image and hides the
 * spinner. SetState toggles the spinner only for Play and Stream, and any other state leaves the
 * view unchanged.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Helpers.NativeMultipictureCompatibility;

namespace Brirarel.Views.VideoPlayer
{
    public class MjpegVideoDisplay : FrameLayout
    {
        public AppCompatImageView Display { get; private set; }
        public ProgressBar LoadingIndicator { get; private set; }
        
        public MjpegVideoDisplay(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) => Initialize();
        public MjpegVideoDisplay(Context context) : base(context) => Initialize();
        public MjpegVideoDisplay(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize();
        public MjpegVideoDisplay(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Initialize();
        
        /// <summary>
        /// Each frame runs SetState(Stream) again; there is no stored state here, so this simply
        /// hides the spinner again.
        /// </summary>
        public void ShowFrame(Bitmap bitmap)
        {
            Display.SetImageBitmap(bitmap);
            SetState(PlayerState.Stream);
        }
        
        public void SetState(PlayerState state)
        {
            switch (state)
            {
                case PlayerState.Play:
                    LoadingIndicator.Visibility = ViewStates.Visible;
                    break;
                case PlayerState.Stream:
                    LoadingIndicator.Visibility = ViewStates.Invisible;
                    break;
            }
        }
        
        private void Initialize()
        {
            var playerView = new AppCompatImageView(Context);
            // -1 is MatchParent in both directions, and FitCenter keeps the frame's aspect ratio
            // inside that area.
            var playerLayoutParams = new LayoutParams(-1, -1);
            playerView.SetAdjustViewBounds(true);
            playerView.SetScaleType(ImageView.ScaleType.FitCenter);
            playerView.LayoutParameters = playerLayoutParams;
            
            var loadingIndicator = new ProgressBar(Context);
            var loadingIndicatorParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };
            loadingIndicator.LayoutParameters = loadingIndicatorParams;
            loadingIndicator.IndeterminateDrawable.SetColorFilter(Color.LightGray, PorterDuff.Mode.Multiply);
            
            Display = playerView;
            LoadingIndicator = loadingIndicator;
            
            AddView(Display);
            // Added last so the spinner draws over the image; a ProgressBar is visible by default,
            // so it shows until the first frame arrives.
            AddView(loadingIndicator);
        }
    }
}
