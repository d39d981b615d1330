/*
 * Computes joystick layout from the shorter display side. The whole control is 60% of that side,
 * square and anchored bottom-left, with a centred background at half the control and a knob at 40%
 * of it.
 */
using System.Drawing;
using Common.Util;
using Android.Views;
using Android.Widget;

namespace Brirarel.UIControls.Manipulators
{
    public class JoystickViewParams : ManipulatorViewParams
    {
        public JoystickViewParams(Size displaySize) : base(ManipulatorType.Joystick)
        {
            var constolSize = displaySize.Height > displaySize.Width ? displaySize.Width * 0.6 : displaySize.Height * 0.6;
            var backgroundSize = constolSize * 0.5;
            var trackPointGap = constolSize * 0.4;

            int constolInSize = (int)constolSize;
            int maCutSize = (int)backgroundSize;
            int tpInSize = (int)trackPointGap;

            ManipulatorLayoutParams = new FrameLayout.LayoutParams(constolInSize, constolInSize, GravityFlags.Left | GravityFlags.Bottom);
            BackgroundLayoutParams = new FrameLayout.LayoutParams(maCutSize, maCutSize, GravityFlags.Center);
            TrackPointSize = new Size(tpInSize, tpInSize);
            // All terms are ints, so for a 1080x1920 screen the control is 648 and the knob 259,
            // giving (648 - 129 - 100) / 2 = 209.
            TrackPointMaxOffset = (ManipulatorLayoutParams.Height - TrackPointSize.Height / 2 - 100) / 2;

            TrackPointImgId = Resource.Drawable.ic_dot_white;
            BackgroundViewImgId = Resource.Drawable.ic_control_joystick;
        }
    }
}
