/*
 * Tints an image button by its touch and enabled state. Touch down applies the pressed color, and
 * release or cancel restores white. Setting Enabled switches the image between white and gray. No
 * filter is applied until Enabled is set or the button is touched.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Brirarel.Util;

namespace Brirarel.Views
{
    public class TintableImageButton : AppCompatImageButton
    {
        private Color _pressedColor;
        private Color _defaultColor;
        private Color _disabledColor;

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;

                // Setting Enabled applies the new tint at once, without waiting for a touch.
                SetColorFilter(value ? _defaultColor : _disabledColor);
            }
        }

        public TintableImageButton(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        public TintableImageButton(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        public TintableImageButton(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public TintableImageButton(Context context)
            : base(context)
        {
            Initialize();
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // A disabled button skips the touch tinting, so its gray tint is kept.
            if(!Enabled)
            {
                return base.OnTouchEvent(e);
            }

            if (e.Action == MotionEventActions.Down)
            {
                SetColorFilter(_pressedColor);
            }

            // Move events leave the filter as it is, so the pressed tint stays while the finger
            // drags, even outside the button, until it lifts or the gesture is cancelled.
            if (e.Action == MotionEventActions.Cancel || e.Action == MotionEventActions.Up)
            {
                SetColorFilter(_defaultColor);
            }

            return base.OnTouchEvent(e);
        }

        private void Initialize()
        {
            // The pressed color comes from the app's color resource with this id, read through
            // AndroidColorUtils using the view's Context.
            _pressedColor = AndroidColorUtils.GetColorFromResources(Context, 2131099810);
            _defaultColor = Color.White;
            _disabledColor = Color.Gray;
        }
    }
}
