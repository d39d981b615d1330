/*
 * Number picker preference with a default of 10 and a range of 1 to 30. Storage, the dialog and
 * the row text are all inherited from NumberPickerPreference.
 */
using Android.Content;

namespace Brirarel.UIControls.CustomPreferences
{
    /// <summary>
    /// Диалоговое окно для изменения частоты воспроизведения в полноэкранном режиме.
    /// </summary>
    public class FullscreenFpsPickerPreferencecs : NumberPickerPreference
    {
        public FullscreenFpsPickerPreferencecs(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {  }    

        public FullscreenFpsPickerPreferencecs(Context context) : base(context)
        { }

        public FullscreenFpsPickerPreferencecs(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        { }

        public FullscreenFpsPickerPreferencecs(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        { }

        public FullscreenFpsPickerPreferencecs(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        { }

        /// <summary>
        /// Returned until a value is stored and used when the XML gives no default. It lies within
        /// the range, so the setter accepts it.
        /// </summary>
        public override int DefaultValue => 10;

        public override int MinValue => 1;

        /// <summary>
        /// The setter drops anything above 30, for example 31, and keeps the stored value.
        /// </summary>
        public override int MaxValue => 30;
    }
}
