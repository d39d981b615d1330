/*
 * Binds one cell of a scrollable multi-picture grid for the shared
 * IScrollableMultipictureCell<Bitmap> contract. Shared code pushes video frames, a title and a
 * PlayerState into it. Each frame is scaled either stretched or fitted, depending on the
 * proportions setting and the current frame and view sizes. The player state switches between the
 * progress spinner, a text placeholder and the image. Clicks and confirmed long clicks come back
 * out as plain events.
 */
using System;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Core.Helpers;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.ScrollableMultipicture;
using Core.Helpers.Settings;

namespace Brirarel.UIControls.ViewHolders
{
    public class ScrollableMultipictureCellViewHolder : Android.Support.V7.Widget.RecyclerView.ViewHolder,
        IScrollableMultipictureCell<Bitmap>
    {
        public ImageView FrameImage { get; }

        public ProgressBar ProgressBar { get; }

        public TextView Title { get; }

        public event EventHandler CellClicked;
        public event EventHandler CellLongClicked;
        private readonly AppSettingsManager _appSettingsManager = new AppSettingsManager();
        /// <summary>
        /// Read once when the holder is created. A later change to the video settings does not
        /// reach existing holders.
        /// </summary>
        private ProportionMode _proportionsMode;
        private TextView _textPlaceholder;

        public ScrollableMultipictureCellViewHolder(View itemView) : base(itemView)
        {
            FrameImage = itemView.FindViewById<ImageView>(Resource.Id.item_frame_image);
            ProgressBar = itemView.FindViewById<ProgressBar>(Resource.Id.item_progress_bar);
            // The spinner is tinted light gray by multiplying its indeterminate drawable's colors.
            ProgressBar.IndeterminateDrawable.SetColorFilter(Color.LightGray, PorterDuff.Mode.Multiply);
            
            Title = itemView.FindViewById<TextView>(Resource.Id.camera_title);

            itemView.Click += OnCellClicked;
            itemView.LongClick += OnCellLongClicked;

            _proportionsMode = _appSettingsManager.GetVideoSettings().VideoProportions;

            _textPlaceholder = itemView.FindViewById<TextView>(Resource.Id.item_frame_text_placeholder);
        }

        public void ShowImage(Bitmap bitmap)
        {
            // Chosen again for every frame, because the result depends on both the frame's size
            // and the view's current size.
            var scaleType = GetScaleType(bitmap.Width, bitmap.Height);
            FrameImage.SetScaleType(scaleType);
            FrameImage.SetImageBitmap(bitmap);
        }

        public void SetTitle(string title)
        {
            Title.Text = title;
        }

        public void SetCellState(PlayerState cellState)
        {
            // States not listed here leave the cell unchanged. Connecting and NoConnection also
            // leave the image's visibility as it was, so the last frame can stay on screen.
            switch (cellState)
            {
                case PlayerState.Playing:
                {
                    ProgressBar.Visibility = ViewStates.Invisible;
                    _textPlaceholder.Visibility = ViewStates.Invisible;
                    FrameImage.Visibility = ViewStates.Visible;
                    break;
                }
                case PlayerState.Connecting:
                {
                    ProgressBar.Visibility = ViewStates.Visible;
                    _textPlaceholder.Visibility = ViewStates.Invisible;
                    break;
                }
                case PlayerState.NoConnection:
                {
                    ProgressBar.Visibility = ViewStates.Invisible;
                    _textPlaceholder.Text = LocalizationResource.NoConnect;
                    _textPlaceholder.Visibility = ViewStates.Visible;
                    break;
                }
                case PlayerState.Unauthorized:
                {
                    ProgressBar.Visibility = ViewStates.Invisible;
                    _textPlaceholder.Text = LocalizationResource.NoAuthorization;
                    _textPlaceholder.Visibility = ViewStates.Visible;
                    FrameImage.Visibility = ViewStates.Invisible;
                    break;
                }
            }
        }

        /// <summary>
        /// Reflects the view's laid-out size, which is 0 by 0 before the first layout.
        /// </summary>
        public Size Size => new Size(FrameImage.Width, FrameImage.Height);

        private ImageView.ScaleType GetScaleType(int videoFrameWidth, int videoFrameHeight)
        {
            var proportionMode = ProportionsModeCalculator.CalculateProportionsMode(
                _proportionsMode,
                videoFrameWidth, videoFrameHeight,
                FrameImage.Width, FrameImage.Height);

            // Only Stretched fills the view and ignores the aspect ratio. Every other mode is
            // letterboxed with FitCenter.
            return proportionMode == ProportionMode.Stretched ? ImageView.ScaleType.FitXy : ImageView.ScaleType.FitCenter;
        }

        private void OnCellClicked(object sender, EventArgs eventArgs)
        {
            CellClicked?.Invoke(sender, EventArgs.Empty);
        }

        private void OnCellLongClicked(object sender, View.LongClickEventArgs longClickEventArgs)
        {
            // CellLongClicked is raised only when the long click is marked handled.
            if (longClickEventArgs.Handled)
                CellLongClicked?.Invoke(sender, EventArgs.Empty);
        }
    }
}
