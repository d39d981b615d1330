/*
 * Base for dialog preferences that store one integer within inclusive bounds set by subclasses.
 * Every constructor sets the dialog and row widget layouts. The row shows the stored value in a
 * text view captured at bind time. The CurrentValue setter persists only in-range values and
 * refreshes that text either way.
 */
using Android.Content;
using Android.Content.Res;
using Android.Support.V7.Preferences;
using Android.Util;
using Android.Widget;
using Java.Lang;

namespace Brirarel.UIControls.CustomPreferences
{
    /// <summary>
    /// Реализация диалогового окна с выбором числового значения.
    /// </summary>
    public abstract class NumberPickerPreference : DialogPreference
    {
        #region Fields & properties.

        /// <summary>
        /// Text view of the last bound row. It is null before the first bind or when the widget
        /// layout lacks widget_digit_text_view.
        /// </summary>
        private TextView _currentValueTextView;

        /// <summary>
        /// Значение по умолчанию.
        /// </summary>
        public abstract int DefaultValue { get; }

        /// <summary>
        /// Минимальное значение.
        /// </summary>
        public abstract int MinValue { get; }

        /// <summary>
        /// Максимальное значение.
        /// </summary>
        public abstract int MaxValue { get; }

        public int CurrentValue
        {
            get => GetPersistedInt(DefaultValue);
            set
            {
                // Out-of-range values are dropped silently. With bounds of 1 to 10, setting 0
                // keeps the old value, while setting 7 stores 7.
                if (CheckValue(value))
                {
                    PersistInt(value);
                }

                if (_currentValueTextView != null)
                {
                    // The text reads the getter back, so it shows the stored value even when the
                    // new one was dropped.
                    _currentValueTextView.Text = $" {CurrentValue}";
                }
            }
        }


        #endregion


        #region Ctors.

        protected NumberPickerPreference(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Initialize();
        }

        protected NumberPickerPreference(Context context) : base(context)
        {
            Initialize();
        }

        protected NumberPickerPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        protected NumberPickerPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }

        protected NumberPickerPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        #endregion


        #region Public & private methods.

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);

            // The id comes from the widget layout set in Initialize.
            _currentValueTextView = holder.FindViewById(Resource.Id.widget_digit_text_view) as TextView;

            if (_currentValueTextView != null)
            {
                _currentValueTextView.Text = $" {CurrentValue}";
            }
        }

        protected override Object OnGetDefaultValue(TypedArray aValue, int index)
        {
            // Uses the XML default attribute when present, otherwise DefaultValue.
            return aValue.GetInteger(index, DefaultValue);
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Object defaultValue)
        {
            if (restorePersistedValue)
            {
                // Going through the setter refreshes the row text if a row is already bound.
                CurrentValue = GetPersistedInt(DefaultValue);

                return;
            }

            // An XML default outside the range is not stored, so the getter keeps returning
            // DefaultValue.
            CurrentValue = (int)defaultValue;
        }

        private void Initialize()
        {
            // Sets the layouts for the picker dialog and for the digit widget in the row.
            DialogLayoutResource = Resource.Layout.preference_picker_dialog;

            WidgetLayoutResource = Resource.Layout.preference_widget_digit;
        }

        private bool CheckValue(int value)
        {
            // The bounds are inclusive, so for 1 to 30 both 1 and 30 pass.
            return value >= MinValue && value <= MaxValue;
        }

        #endregion
    }
}
