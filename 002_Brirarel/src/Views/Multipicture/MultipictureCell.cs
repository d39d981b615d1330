/*
 * A camera tile for a multi-picture grid. It is a RelativeLayout that builds its title, frame
 * image, text placeholder, add-camera icon and a centered spinner in code, then switches which of
 * them show as the player reports its state. Callers push bitmaps through ShowFrame or
 * ShowPreview, which pick the image scale from the stored proportion setting and the frame's
 * measured size, and drive the rest through SetState. Most visibility changes run as 500 ms alpha
 * fades, and the two listener classes at the end flip Visibility when a fade starts or ends.
 * CameraId is the shared state that gates most transitions: while it is Guid.Empty the cell counts
 * as empty and ignores Stream, Play, Error and Unauthorized.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Settings;
using Brirarel.Util;

namespace Brirarel.Views.Multipicture
{
    public class MultipictureCell : RelativeLayout
    {
        /// <summary>
        /// The title gets this id so the frame, the add-camera icon and the spinner container can
        /// be laid out below it with LayoutRules.Below; it only has to be unique among this cell's
        /// children.
        /// </summary>
        private const int TitleViewId = 1;
        /// <summary>
        /// SetMargins takes pixels, so this value gives each child a 1 pixel inset on every side
        /// and leaves the border background showing around it.
        /// </summary>
        private const int MarginDp = 1;
        /// <summary>
        /// Duration in milliseconds shared by the fade-out and fade-in animations.
        /// </summary>
        private const int FadeOutDuration = 500;
        
        /// <summary>
        /// Holds the spinner so that both are shown, hidden and faded as one; it covers the area
        /// below the title.
        /// </summary>
        private RelativeLayout _loadingIndicatorContainer;
        private readonly AppSettingsManager _appSettingsManager = new AppSettingsManager();
        /// <summary>
        /// Read once from the video settings in Initialize, so a cell keeps the proportion mode
        /// that was current when it was built.
        /// </summary>
        private ProportionMode _proportionsMode;
        
        public TextView Title { get; private set; }
        public ImageView Frame { get; private set; }
        public ImageView AddCameraPlaceholder { get; private set; }
        public TextView PlaceHolder { get; private set; }
        public ProgressBar LoadingIndicator { get; private set; }
        
        /// <summary>
        /// Empty means no camera is bound; the Stream, Play, Error and Unauthorized cases of
        /// SetState do nothing while this holds.
        /// </summary>
        public bool IsEmpty => CameraId == Guid.Empty;
        
        public Guid CameraId { get; set; }
        
        public int Position { get; set; }

        /// <summary>
        /// Every constructor runs Initialize, so the child views exist whichever way Android or
        /// code creates the cell.
        /// </summary>
        public MultipictureCell(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) => Initialize();
        public MultipictureCell(Context context) : base(context) => Initialize();
        public MultipictureCell(Context context, IAttributeSet attrs) : base(context, attrs) => Initialize();
        public MultipictureCell(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) => Initialize();
        
        /// <summary>
        /// The scale type is set before the bitmap so the first draw already uses it. The Stream
        /// state then fades the frame in, but for an empty cell it does nothing, which leaves the
        /// bitmap set on a possibly hidden frame.
        /// </summary>
        public void ShowFrame(Bitmap bitmap)
        { 
            var scaleType = GetScaleType(bitmap.Width, bitmap.Height);
            Frame.SetScaleType(scaleType);
            Frame.SetImageBitmap(bitmap);
            SetState(PlayerState.Stream);
        }
        
        /// <summary>
        /// Unlike ShowFrame, this runs the fades directly without the IsEmpty check, so a preview
        /// shows even on a cell with no CameraId.
        /// </summary>
        public void ShowPreview(Bitmap bitmap)
        {
            var scaleType = GetScaleType(bitmap.Width, bitmap.Height);
            Frame.SetScaleType(scaleType);
            Frame.SetImageBitmap(bitmap);
            
            AnimateVisibilityChanges(PlaceHolder, ViewStates.Invisible, FadeOutDuration);
            AnimateVisibilityChanges(Frame, ViewStates.Visible, FadeOutDuration);
            AnimateVisibilityChanges(_loadingIndicatorContainer, ViewStates.Invisible, FadeOutDuration);
        }
        
        /// <summary>
        /// The Default and Pause cases switch visibility at once without animation, while the other
        /// cases fade; any state not listed leaves the cell unchanged.
        /// </summary>
        public void SetState(PlayerState playerState)
        {
            switch (playerState)
            {
                // Resets the cell to blank, including the title text; the add-camera icon is not
                // touched here.
                case PlayerState.Default:
                    PlaceHolder.Visibility = ViewStates.Invisible;
                    Title.Text = string.Empty;
                    Frame.Visibility = ViewStates.Invisible;
                    _loadingIndicatorContainer.Visibility = ViewStates.Invisible;
                    break;
                case PlayerState.Stream:
                    if (IsEmpty)
                    {
                        return;
                    }
                    
                    AnimateVisibilityChanges(PlaceHolder, ViewStates.Invisible, FadeOutDuration);
                    AnimateVisibilityChanges(Frame, ViewStates.Visible, FadeOutDuration);
                    AnimateVisibilityChanges(_loadingIndicatorContainer, ViewStates.Invisible, FadeOutDuration);
                    break;
                // The spinner fades in over whatever the frame shows, so the last image stays
                // visible beneath it while loading.
                case PlayerState.Play:
                    if (IsEmpty)
                    {
                        return;
                    }
                    
                    AnimateVisibilityChanges(_loadingIndicatorContainer, ViewStates.Visible, FadeOutDuration);
                    AnimateVisibilityChanges(PlaceHolder, ViewStates.Invisible, FadeOutDuration);
                    break;
                // Hides the content at once but keeps the title text, unlike Default, and runs
                // even for an empty cell.
                case PlayerState.Pause:
                    PlaceHolder.Visibility = ViewStates.Invisible;
                    Frame.Visibility = ViewStates.Invisible;
                    _loadingIndicatorContainer.Visibility = ViewStates.Invisible;
                    break;
                // The frame is left as it is; the placeholder is added after it in Initialize, so
                // the message draws on top of any old image.
                case PlayerState.Error:
                    if (IsEmpty)
                    {
                        return;
                    }
                    
                    PlaceHolder.Text = LocalizationResource.NoConnect;
                    AnimateVisibilityChanges(PlaceHolder, ViewStates.Visible, FadeOutDuration);
                    AnimateVisibilityChanges(_loadingIndicatorContainer, ViewStates.Invisible, FadeOutDuration);
                    break;
                // Also hides the add-camera icon and the frame, leaving only the title and the
                // message text.
                case PlayerState.Unauthorized:
                    if (IsEmpty)
                    {
                        return;
                    }
                    
                    PlaceHolder.Text = LocalizationResource.NoAuthorization;
                    ToggleAddCameraPlaceHolder(false);
                    AnimateVisibilityChanges(PlaceHolder, ViewStates.Visible, FadeOutDuration);
                    AnimateVisibilityChanges(Frame, ViewStates.Invisible, FadeOutDuration);
                    AnimateVisibilityChanges(_loadingIndicatorContainer, ViewStates.Invisible, FadeOutDuration);
                    break;
            }
        }
        
        /// <summary>
        /// Delegates to the RecycleBitmap extension on Frame; a later ShowFrame or ShowPreview
        /// supplies a new bitmap.
        /// </summary>
        public void RemoveImage()
        {
            Frame.RecycleBitmap();
        }
        
        /// <summary>
        /// The change is set directly, not faded. It uses Invisible rather than Gone, so the icon
        /// keeps its place in the layout.
        /// </summary>
        public void ToggleAddCameraPlaceHolder(bool isVisible)
        {
            AddCameraPlaceholder.Visibility = isVisible ? ViewStates.Visible : ViewStates.Invisible;
        }
        
        /// <summary>
        /// The children are created first and attached at the end; their add order sets the drawing
        /// order, so later views sit on top.
        /// </summary>
        private void Initialize()
        {
            CameraId = Guid.Empty;
            
            SetBackgroundResource(Resource.Drawable.picture_background_border);
            
            var title = new TextView(Context);
            var titleParameters = new LayoutParams(
                LayoutParams.MatchParent,
                LayoutParams.WrapContent);
            titleParameters.AddRule(LayoutRules.AlignParentTop);
            SetMarginForLayoutParameters(titleParameters, MarginDp);
            // The id must be set before the Below rules that refer to title.Id are added further
            // down.
            title.Id = TitleViewId;
            title.SetTextColor(Android.Graphics.Color.White);
            title.SetBackgroundColor(Android.Graphics.Color.Transparent);
            title.Gravity = GravityFlags.CenterHorizontal;
            title.LayoutParameters = titleParameters;
            // Together with the one-line limit, a long camera name is cut off with an ellipsis
            // rather than wrapping.
            title.Ellipsize = TextUtils.TruncateAt.End;
            title.SetMaxLines(1);
            
            var frame = new ImageView(Context);
            // -1 is the MatchParent constant, so the frame fills the cell below the title.
            var frameParameters = new LayoutParams(-1, -1);
            SetMarginForLayoutParameters(frameParameters, MarginDp);
            frameParameters.AddRule(LayoutRules.Below, title.Id);
            frame.SetAdjustViewBounds(true);

            // The setting is read on the constructor path, so a change to the proportion setting
            // reaches only cells built afterwards.
            _proportionsMode = _appSettingsManager.GetVideoSettings().VideoProportions;
            
            frame.LayoutParameters = frameParameters;
            frame.SetPadding(1, 1, 1, 1);
            frame.SetBackgroundColor(AndroidColorUtils.GetColorFromResources(Context, Resource.Color.cell_background));
            
            var placeHolder = new TextView(Context);
            var placeHolderParameters =  new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            placeHolderParameters.AddRule(LayoutRules.CenterInParent);
            SetMarginForLayoutParameters(placeHolderParameters, MarginDp);
            placeHolder.LayoutParameters = placeHolderParameters;
            placeHolder.Gravity = GravityFlags.CenterHorizontal;
            placeHolder.SetTextColor(Android.Graphics.Color.White);
            placeHolder.SetMaxLines(2);
            placeHolder.SetBackgroundColor(Android.Graphics.Color.DarkGray);
            // Starts hidden; only Error and Unauthorized make it visible.
            placeHolder.Visibility = ViewStates.Invisible;
            
            var addCameraPlaceHolder = new ImageView(Context);
            var addCameraPlaceHolderParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            SetMarginForLayoutParameters(addCameraPlaceHolderParameters, MarginDp);
            addCameraPlaceHolderParameters.AddRule(LayoutRules.Below, title.Id);
            addCameraPlaceHolder.SetAdjustViewBounds(true);
            addCameraPlaceHolder.LayoutParameters = addCameraPlaceHolderParameters;
            // The 36 pixel caps take effect only because adjust view bounds was turned on above.
            addCameraPlaceHolder.SetMaxHeight(36);
            addCameraPlaceHolder.SetScaleType(ImageView.ScaleType.Center);
            addCameraPlaceHolder.SetMaxWidth(36);
            addCameraPlaceHolder.SetBackgroundColor(Android.Graphics.Color.Transparent);
            addCameraPlaceHolder.SetImageResource(Resource.Drawable.ic_plus_64dp);
            // Gray with alpha 100 of 255 draws the plus icon semi-transparent.
            addCameraPlaceHolder.SetColorFilter(new Color(Android.Graphics.Color.Gray.R, Android.Graphics.Color.Gray.G,
                Android.Graphics.Color.Gray.B, (byte) 100));

            _loadingIndicatorContainer = new RelativeLayout(Context);
            var loadingIndicatorContainerLayoutParams = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            loadingIndicatorContainerLayoutParams.AddRule(LayoutRules.Below, title.Id);
            SetMarginForLayoutParameters(loadingIndicatorContainerLayoutParams, MarginDp);
            
            _loadingIndicatorContainer.SetBackgroundColor(Android.Graphics.Color.Transparent);
            _loadingIndicatorContainer.LayoutParameters = loadingIndicatorContainerLayoutParams;
            
            var loadingIndicator = new ProgressBar(Context);
            var loadingIndicatorParams = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            loadingIndicatorParams.AddRule(LayoutRules.CenterInParent);
            loadingIndicator.LayoutParameters = loadingIndicatorParams;
            // Multiplying by light gray dims and grays the default spinner drawable.
            loadingIndicator.IndeterminateDrawable.SetColorFilter(Android.Graphics.Color.LightGray, PorterDuff.Mode.Multiply);
            
            _loadingIndicatorContainer.AddView(loadingIndicator);
            
            Frame = frame;
            Title = title;
            AddCameraPlaceholder = addCameraPlaceHolder;
            PlaceHolder = placeHolder;
            LoadingIndicator = loadingIndicator;
            
            // The add order is the z-order: title, add-camera icon, frame, text placeholder, then
            // spinner container. A visible frame therefore hides the add-camera icon, and the text
            // and spinner draw above the frame.
            AddView(Title);
            AddView(AddCameraPlaceholder);
            AddView(Frame);
            AddView(PlaceHolder);
            AddView(_loadingIndicatorContainer);
            
            // Only the container is hidden, after attaching; the spinner inside stays visible and
            // shows whenever the container does.
            _loadingIndicatorContainer.Visibility = ViewStates.Invisible;
        }
        
        /// <summary>
        /// Returns early when the view already reports the target state. Visibility changes only in
        /// the listeners: a fade-out keeps the view Visible until it ends, so during a running
        /// fade-out the view still counts as Visible for this check.
        /// </summary>
        private void AnimateVisibilityChanges(View v, ViewStates state, int durationMs = FadeOutDuration)
        {
            if (v.Visibility == state)
            {
                return;
            }

            if (state == ViewStates.Invisible)
            {
                // Alpha ends at 0, and the listener sets Invisible when the fade ends.
                v.Animate().Alpha(0).SetDuration(durationMs).SetListener(new FadeAnimationListener(v));
            }
            else
            {
                // The listener sets alpha 0 and makes the view Visible when the animation starts,
                // and the animator then raises alpha to 1.
                v.Animate().Alpha(1).SetDuration(durationMs).SetListener(new RevealAnimationListener(v));
            }
        }
        
        private static void SetMarginForLayoutParameters(LayoutParams parameters, int margin)
        { 
            parameters.SetMargins(margin, margin, margin, margin);
        }

        /// <summary>
        /// The bitmap's own size and the frame's current measured size go to the calculator; before
        /// layout, Frame.Width and Height are 0. Only a computed Stretch mode maps to FitXy, which
        /// fills the frame and can distort the image. Every other mode maps to FitCenter, which
        /// keeps the aspect ratio.
        /// </summary>
        private ImageView.ScaleType GetScaleType(int videoFrameWidth, int videoFrameHeight)
        {
            var proportionsMode = ProportionsModeCalculator.CalculateProportionsMode(_proportionsMode, videoFrameWidth,
                videoFrameHeight, Frame.Width, Frame.Height);

            return proportionsMode == ProportionMode.Stretch
                ? ImageView.ScaleType.FitXy
                : ImageView.ScaleType.FitCenter;
        }
    }

    /// <summary>
    /// Finishes a fade-out by hiding the view once its alpha animation ends; the other callbacks do
    /// nothing.
    /// </summary>
    public class FadeAnimationListener : Java.Lang.Object, Android.Animation.Animator.IAnimatorListener
    {
        private readonly View _view;

        public FadeAnimationListener(View view) => _view = view;

        public void OnAnimationCancel(Android.Animation.Animator animation)
        {
        }

        public void OnAnimationEnd(Android.Animation.Animator animation)
        {
            _view.Visibility = ViewStates.Invisible;
        }

        public void OnAnimationRepeat(Android.Animation.Animator animation)
        {
        }

        public void OnAnimationStart(Android.Animation.Animator animation)
        {
        }
    }
    
    /// <summary>
    /// Starts a fade-in by making the view visible at zero alpha when the animation begins; the
    /// other callbacks do nothing.
    /// </summary>
    public class RevealAnimationListener : Java.Lang.Object, Android.Animation.Animator.IAnimatorListener
    {
        private readonly View _view;

        public RevealAnimationListener(View view) => _view = view;

        public void OnAnimationCancel(Android.Animation.Animator animation)
        {
        }

        public void OnAnimationEnd(Android.Animation.Animator animation)
        {
        }

        public void OnAnimationRepeat(Android.Animation.Animator animation)
        {
        }

        public void OnAnimationStart(Android.Animation.Animator animation)
        {
            _view.Alpha = 0;
            _view.Visibility = ViewStates.Visible;
        }
    }
}
