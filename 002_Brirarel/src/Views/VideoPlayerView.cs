using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Brirarel.Interfaces;
using Brirarel.Models;
using Brirarel.UIControls.Containers;
using Brirarel.UIControls.Helpers;
using Brirarel.Views.VideoPlayer;
using Brirarel.Views.Zoom;
using Common.Helpers;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Size = System.Drawing.Size;

namespace Brirarel.Views
{
	/// <summary>
	/// One page of the fullscreen pager: a camera's video display, either the surface that H.264
	/// and HEVC decoders draw into or the picture that MJPEG frames are shown in, which can be
	/// pinched and dragged, with the loading indicator and the placeholder text over it.
	/// </summary>
	public class VideoPlayerView : FrameLayout
	{
		private readonly ProportionMode _proportionMode;
		private readonly IFullscreenView _fullscreenView;
		private FrameLayout _videoContainer;
		private ProgressBar _loadingIndicator;
		private TextView _placeholder;
		private ZoomableView _zoomableView;
		private VideoPlayerViewTouchListener _touchListener;
		private Size _h264FrameSize;

		/// <param name="proportionMode">How frames are fitted into the display.</param>
		/// <param name="fullscreenView">Gives the frame size limit that the placeholder tells of.</param>
		public VideoPlayerView(Context context, ProportionMode proportionMode, IFullscreenView fullscreenView) : base(context)
		{
			_proportionMode = proportionMode;
			_fullscreenView = fullscreenView;
			Initialize();
		}

		/// <summary>
		/// Raised with the display's scale: 1 unzoomed, up to 4.
		/// </summary>
		public event EventHandler<float> ScaleChanged;

		/// <summary>
		/// Raised with the screen position of a single tap.
		/// </summary>
		public event Action<PointF> OnTap;

		public H264SurfaceView H264Display { get; private set; }

		public AppCompatImageView MjpegDisplay { get; private set; }

		public bool IsZoomed => _zoomableView.Scale > _zoomableView.MinScale;

		/// <summary>
		/// Size of the decoded H.264 or HEVC frames; the surface is fitted to it.
		/// </summary>
		public Size H264FrameSize
		{
			get => _h264FrameSize;
			set
			{
				_h264FrameSize = value;
				FitH264Display();
			}
		}

		/// <summary>
		/// Lays the display out unzoomed over the given size of the page.
		/// </summary>
		public void ResetZoomParameters(Size displaySize)
		{
			_zoomableView.SetInitialParameters(displaySize.Width, displaySize.Height, displaySize.Width, displaySize.Height);
		}

		/// <summary>
		/// Zoom off also takes the display back to its unzoomed place.
		/// </summary>
		public void SetZoomAvailability(bool isAvailable)
		{
			_zoomableView.ZoomEnabled = isAvailable;
			_touchListener.SetZoomableView(isAvailable ? _zoomableView : null);
			if (!isAvailable && IsZoomed)
			{
				_zoomableView.SetInitialParameters(_zoomableView.ParentViewWidth, _zoomableView.ParentViewHeight,
					_zoomableView.InitialWidth, _zoomableView.InitialHeight);
			}
		}

		/// <summary>
		/// H.264 and HEVC are shown on the surface, anything else as MJPEG pictures.
		/// </summary>
		public void SetVideoDisplayVisibility(VideoStreamFormat videoFormat)
		{
			var isDecodedOnSurface = videoFormat == VideoStreamFormat.H264 || videoFormat == VideoStreamFormat.HEVC;
			H264Display.Visibility = isDecodedOnSurface ? ViewStates.Visible : ViewStates.Gone;
			MjpegDisplay.Visibility = isDecodedOnSurface ? ViewStates.Gone : ViewStates.Visible;
		}

		public void SetLoadingIndicatorVisibility(bool loadingIndicatorVisible)
		{
			_loadingIndicator.Visibility = loadingIndicatorVisible ? ViewStates.Visible : ViewStates.Invisible;
		}

		public void SetPlaceholderType(PlaceholderType placeholderType)
		{
			if (placeholderType == PlaceholderType.Hidden)
			{
				_placeholder.Visibility = ViewStates.Gone;
				return;
			}

			_placeholder.Text = GetPlaceholderText(placeholderType);
			_placeholder.Visibility = ViewStates.Visible;
		}

		/// <summary>
		/// Shows a decoded MJPEG frame, stretched or in proportion as the setting says for its size.
		/// </summary>
		public void ShowMjpegFrame(Bitmap bitmap)
		{
			var proportionMode = ProportionsModeCalculator.CalculateProportionsMode(_proportionMode, bitmap.Width, bitmap.Height,
				MjpegDisplay.Width, MjpegDisplay.Height);
			MjpegDisplay.SetScaleType(proportionMode == ProportionMode.Stretch ? ImageView.ScaleType.FitXy : ImageView.ScaleType.FitCenter);
			MjpegDisplay.SetImageBitmap(bitmap);
		}

		/// <summary>
		/// The MJPEG frame on show; null before the first one.
		/// </summary>
		public Bitmap GetSnapshotOfMjpegView()
		{
			return (MjpegDisplay.Drawable as BitmapDrawable)?.Bitmap;
		}

		/// <summary>
		/// The first layout places the display unzoomed over the page, so it can be zoomed before
		/// the activity sizes it.
		/// </summary>
		protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
			base.OnSizeChanged(w, h, oldw, oldh);
			if (_zoomableView.InitialWidth <= 0 && w > 0 && h > 0)
			{
				ResetZoomParameters(new Size(w, h));
			}
		}

		private void Initialize()
		{
			SetBackgroundColor(Color.Black);

			// Both displays sit in the container that is zoomed, so a zoomed picture is laid out
			// again at its new size.
			_videoContainer = new FrameLayout(Context)
			{
				LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent)
			};
			H264Display = new H264SurfaceView(Context)
			{
				LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent, GravityFlags.Center),
				Visibility = ViewStates.Gone
			};
			MjpegDisplay = new AppCompatImageView(Context)
			{
				LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent)
			};
			MjpegDisplay.SetScaleType(ImageView.ScaleType.FitCenter);
			_videoContainer.AddView(H264Display);
			_videoContainer.AddView(MjpegDisplay);

			_loadingIndicator = new ProgressBar(Context)
			{
				LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent, GravityFlags.Center)
			};
			_loadingIndicator.IndeterminateDrawable.SetColorFilter(Color.LightGray, PorterDuff.Mode.Multiply);

			_placeholder = new TextView(Context)
			{
				LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent, GravityFlags.Center),
				Gravity = GravityFlags.Center,
				Visibility = ViewStates.Gone
			};
			_placeholder.SetTextColor(Color.White);

			AddView(_videoContainer);
			// Added after the video so they are drawn over it.
			AddView(_loadingIndicator);
			AddView(_placeholder);

			_zoomableView = new ZoomableView(_videoContainer);
			_zoomableView.ScaleChanged += OnZoomableViewScaleChanged;

			var gestureListener = new PlayerViewCommonGestureListener();
			gestureListener.SingleTapConfirmed += position => OnTap?.Invoke(position);
			gestureListener.ScrollPerformed += (distanceX, distanceY) => _zoomableView.ProcessScroll(distanceX, distanceY);
			_touchListener = new VideoPlayerViewTouchListener(Context, new GestureDetector(Context, gestureListener));
			_touchListener.SetZoomableView(_zoomableView);
			SetOnTouchListener(_touchListener);
		}

		private void OnZoomableViewScaleChanged(float scale)
		{
			FitH264Display();
			ScaleChanged?.Invoke(this, scale);
		}

		/// <summary>
		/// The surface takes the frame's proportions inside the container, or fills it when the
		/// setting stretches the frame; it fills the container until the frame size is known.
		/// </summary>
		private void FitH264Display()
		{
			var areaWidth = _zoomableView.CurrentWidth;
			var areaHeight = _zoomableView.CurrentHeight;
			var frameWidth = _h264FrameSize.Width;
			var frameHeight = _h264FrameSize.Height;
			var proportionMode = ProportionsModeCalculator.CalculateProportionsMode(_proportionMode, frameWidth, frameHeight,
				areaWidth, areaHeight);
			if (frameWidth <= 0 || frameHeight <= 0 || areaWidth <= 0 || areaHeight <= 0 || proportionMode == ProportionMode.Stretch)
			{
				H264Display.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent, GravityFlags.Center);
				return;
			}

			// For example a 1280x720 frame in a 1080x1920 container: 1080x607.
			var scale = Math.Min((double)areaWidth / frameWidth, (double)areaHeight / frameHeight);
			H264Display.LayoutParameters = new LayoutParams((int)(frameWidth * scale), (int)(frameHeight * scale), GravityFlags.Center);
		}

		private string GetPlaceholderText(PlaceholderType placeholderType)
		{
			switch (placeholderType)
			{
				case PlaceholderType.NoArchive:
					return LocalizationResource.NoArchive;
				case PlaceholderType.NoAuthorization:
					return LocalizationResource.NoAuthorization;
				case PlaceholderType.ArchiveEnded:
					return LocalizationResource.ArchiveEnded;
				case PlaceholderType.FrameFormatIsToBigForDevice:
					var maxSize = _fullscreenView?.MaxDecodedSize ?? Size.Empty;
					return maxSize.IsEmpty
						? LocalizationResource.FrameFormatIsToBigForDevice
						: $"{LocalizationResource.FrameFormatIsToBigForDevice} ({maxSize.Width}x{maxSize.Height})";
				default:
					return LocalizationResource.NoConnect;
			}
		}
	}
}
