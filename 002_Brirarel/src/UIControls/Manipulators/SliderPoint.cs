/*
 * Keeps the slider knob horizontally centred by ignoring offset.X, so only vertical movement
 * shows. With slider params the knob is as wide as the control, which gives X = 0.
 */
using System.Drawing;
using Android.Content;

namespace Brirarel.UIControls.Manipulators
{
    public class SliderPoint : TrackPoint
    {
        public SliderPoint(Context c, ManipulatorViewParams viewParams) : base(c, viewParams)
        {
        }

        protected override int GetLocationX(Point offset)
        {
            return ((int)((Manipulator)Parent).LayoutParameters.Width - (int)LayoutParameters.Width) / 2;
        }
    }
}
