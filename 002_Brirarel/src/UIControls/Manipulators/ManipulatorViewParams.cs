/*
 * Holds the layout values that a Manipulator and its TrackPoint are built from. JoystickViewParams
 * and SliderViewParams set each property from the display size in their constructors, and
 * Manipulator reads them when it is created and again in UpdateViewParams.
 */
using System.Drawing;
using Common.Util;
using Android.Widget;

namespace Brirarel.UIControls.Manipulators
{
    public abstract class ManipulatorViewParams
    {
        protected ManipulatorViewParams(ManipulatorType type)
        {
            Type = type;
        }

        public ManipulatorType Type { get; protected set; }
        public FrameLayout.LayoutParams ManipulatorLayoutParams { get; protected set; }
        public FrameLayout.LayoutParams BackgroundLayoutParams { get; protected set; }
        public Size TrackPointSize { get; protected set; } //Размер Ч/Б кружка на схвате

        public double TrackPointMaxOffset { get; protected set; }//Максимальное отклонение кружка от базового положения

        public int TrackPointImgId { get; protected set; }
        public int BackgroundViewImgId { get; protected set; }
    }
}
