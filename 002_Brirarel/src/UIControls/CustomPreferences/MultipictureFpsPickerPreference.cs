/*
 * Number picker preference with a default of 4 and a range of 1 to 10. Storage, the dialog and the
 * row text are all inherited from NumberPickerPreference.
 */
using Android.Content;

namespace Brirarel.UIControls.CustomPreferences
{
    /// <summary>
    /// Диалоговое окно для изменения частоты воспроизведения в многоэкранном режиме.
    /// </summary>
    public class MultipictureFpsPickerPreference : NumberPickerPreference
    {
        public MultipictureFpsPickerPreference(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
            : base(javaReference, transfer)
        { }

        public MultipictureFpsPickerPreference(Context context) : base(context)
        { }

        public MultipictureFpsPickerPreference(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        { }

        public MultipictureFpsPickerPreference(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        { }

        public MultipictureFpsPickerPreference(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        { }

        /// <summary>
        /// Returned by CurrentValue until a value is stored, and used when the XML gives no
        /// default.
        /// </summary>
        public override int DefaultValue => 4;

        public override int MinValue => 1;

        /// <summary>
        /// The setter drops anything above 10, so setting 12 leaves the stored value unchanged.
        /// </summary>
        public override int MaxValue => 10;
    }
}
