/*
 * Vertical slider variant of Manipulator with zoom buttons. Its knob is a SliderPoint that stays
 * horizontally centred, and diagonal commands are always off. Its background is a vertical
 * LinearLayout of a plus button, the slider image and a minus button. Tapping a button raises
 * ZoomBtnClick with true for plus and false for minus, and UpdateSize rebuilds SliderViewParams
 * for a new display size.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using Common.Util;
using Color = Android.Graphics.Color;

namespace Brirarel.UIControls.Manipulators
{
    public class Slider : Manipulator
    {
        public Slider(Context c, Size displaySize, bool stepParams) : base(
            c, 
            new SliderViewParams(displaySize), 
            stepParams, 
            false)
        {
        }

        public event Action<bool> ZoomBtnClick;

        public override void UpdateSize(Size displaySize)
        {
            UpdateViewParams(new SliderViewParams(displaySize));
        }

        protected override TrackPoint CreateTrackPoint(Context c, ManipulatorViewParams viewParams)
        {
            return new SliderPoint(c, viewParams);
        }

        /// <summary>
        /// Called from the base constructor, so only the arguments and this view's Resources are
        /// available here.
        /// </summary>
        protected override View CreateBackgroundView(Context c, ManipulatorViewParams viewParams)
        {
            var zoomInBtn = CreateZoomBtn(c, true);
            var zoomOutBtn = CreateZoomBtn(c, false);
            var controlView = CreateImageView(c, viewParams.BackgroundViewImgId);
            var view = new LinearLayout(c)
            {
                LayoutParameters = viewParams.BackgroundLayoutParams,
                Orientation = Orientation.Vertical
            };
            view.AddView(zoomInBtn);
            view.AddView(controlView);
            view.AddView(zoomOutBtn);
            return view;
        }

        private ImageButton CreateZoomBtn(Context c, bool isZoomInBtn)
        {
            // Converts 32 dp to pixels with this view's display metrics, for example 96 px at
            // density 3.
            var btnHeight = TypedValue.ApplyDimension(
                ComplexUnitType.Dip,
                32f,
                Resources.DisplayMetrics);

            // The buttons keep their fixed height plus weight 1, while the image has height 0 and
            // weight 15, so leftover space splits 1:15:1. With a 518 px background and 96 px
            // buttons, the 326 px left gives the image about 287 px and each button about 115 px.
            var btn = new ImageButton(c)
            {
                LayoutParameters = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    (int)btnHeight,
                    1f)
            };
            btn.SetBackgroundColor(Color.Transparent);
            btn.SetImageResource(
                isZoomInBtn
                    ? Resource.Drawable.ic_add_black_24dp
                    : Resource.Drawable.ic_minus_black_24dp);
            // The lambda captures isZoomInBtn, so each button reports its own direction.
            btn.Click += (s, e) => { RaiseZoomBtnClick(isZoomInBtn); };
            return btn;
        }
        private ImageView CreateImageView(Context c, int imgId)
        {
            var view = new ImageView(c)
            {
                LayoutParameters = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    0, 
                    15f)
            };
            view.SetImageResource(imgId);
            view.SetScaleType(ImageView.ScaleType.FitXy);
            return view;
        }

        private void RaiseZoomBtnClick(bool isZoomIn)
        {
            ZoomBtnClick?.Invoke(isZoomIn);
        }
    }
}
