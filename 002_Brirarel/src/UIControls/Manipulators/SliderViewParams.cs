/*
 * Derives slider layout from the shorter display side s. The control is 0.25s wide and 0.8s tall
 * at bottom-right, the background is 60% of the control in each direction, the knob is a square as
 * wide as the control, and the max offset is 15% of the control height.
 */
using System.Drawing;
using Common.Util;
using Android.Views;
using Android.Widget;

namespace Brirarel.UIControls.Manipulators
{
    public class SliderViewParams : ManipulatorViewParams
    {
        public SliderViewParams(Size displaySize) : base(ManipulatorType.Slider)
        {
            var vSize = new Size((int)(displaySize.Width * 0.25), (int)(displaySize.Width * 0.8)); //Вертикальное
            var hSize = new Size((int)(displaySize.Height * 0.25), (int)(displaySize.Height * 0.8));//Горизонтальное

            var constolSize = displaySize.Height > displaySize.Width ? vSize : hSize;
            double controlWidth = constolSize.Width * 0.6;
            double controlHeight = constolSize.Height * 0.6;
            var trackPointSize = new Size(constolSize.Width, constolSize.Width);
            double trackPointMaxOffset = constolSize.Height * 0.15;

            int maWidth = (int)controlWidth, maHeight = (int)controlHeight;

            // For s = 1080 this gives a 270x864 control, a 162x518 background, a 270x270 knob and
            // a max offset of 129.6.
            ManipulatorLayoutParams = new FrameLayout.LayoutParams(constolSize.Width, constolSize.Height, GravityFlags.Right | GravityFlags.Bottom);
            BackgroundLayoutParams = new FrameLayout.LayoutParams(maWidth, maHeight, GravityFlags.Center);
            TrackPointSize = trackPointSize;
            TrackPointMaxOffset = trackPointMaxOffset;


            TrackPointImgId = Resource.Drawable.ic_dot_green;
            BackgroundViewImgId = Resource.Drawable.ic_control_slider_back;
        }
    }
}
