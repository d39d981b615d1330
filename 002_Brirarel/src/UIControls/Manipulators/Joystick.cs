/*
 * Joystick variant of Manipulator: its sizes come from JoystickViewParams, its knob is a plain
 * TrackPoint that moves in both axes, and its background is a single ImageView. UpdateSize
 * rebuilds the params for a new display size and applies them through UpdateViewParams.
 */
using System.Drawing;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Brirarel.UIControls.Manipulators
{
    public class Joystick : Manipulator
    {
        public Joystick(Context context, Size displaySize, bool stepParams, bool supportDiagonal) :
            base(context, new JoystickViewParams(displaySize), stepParams, supportDiagonal)
        {
        }

        public override void UpdateSize(Size displaySize)
        {
            var viewParams = new JoystickViewParams(displaySize);
            UpdateViewParams(viewParams);
        }

        protected override TrackPoint CreateTrackPoint(Context context, ManipulatorViewParams viewParams)
        {
            return new TrackPoint(context, viewParams);
        }

        /// <summary>
        /// Runs inside the base constructor, so it may use only its arguments, not state set by a
        /// Joystick constructor.
        /// </summary>
        protected override View CreateBackgroundView(Context context, ManipulatorViewParams viewParams)
        {
            var constolView = new ImageView(context)
            {
                LayoutParameters = viewParams.BackgroundLayoutParams
            };
            constolView.SetImageResource(viewParams.BackgroundViewImgId);
            return constolView;
        }
    }
}
