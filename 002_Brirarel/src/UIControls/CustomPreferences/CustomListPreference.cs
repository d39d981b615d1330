/*
 * Base for preferences that pick one of a fixed set of integer keys, each shown by its label.
 * Subclasses supply Values and DefaultValue, for example in an Initialize override. The
 * CurrentValue setter persists a key, shows its label as the summary and notifies the change
 * listener.
 */
using Android.Content;
using Android.Content.Res;
using Android.Support.V7.Preferences;
using Android.Util;
using Java.Lang;
using System.Collections.Generic;

namespace Brirarel.UIControls.CustomPreferences
{
    public abstract class CustomListPreference : DialogPreference
    {
        public int CurrentValue
        {
            get => GetPersistedInt(DefaultValue);
            set
            {
                // Keys missing from Values are ignored, with nothing stored and no listener
                // called. For example, 5 is ignored in a two-entry map.
                if (!Values.ContainsKey(value)) return;

                PersistInt(value);

                Summary = Values[value];

                // The listener is called after the value is stored, so its return value cannot
                // undo the change.
                OnPreferenceChangeListener?.OnPreferenceChange(this, value);
            }
        }

        public abstract Dictionary<int, string> Values { get; set; }

        public abstract int DefaultValue { get; set; }

        protected CustomListPreference(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) :
            base(javaReference, transfer)
        {
        }

        protected CustomListPreference(Context context) : base(context)
        {
        }

        protected CustomListPreference(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected CustomListPreference(Context context, IAttributeSet attrs, int defStyleAttr) : base(context,
            attrs, defStyleAttr)
        {
        }

        protected CustomListPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected override Object OnGetDefaultValue(TypedArray aValue, int index)
        {
            // Uses the XML default when present, otherwise DefaultValue, for example 1 in
            // LanguagePreference.
            return aValue.GetInteger(index, DefaultValue);
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Object defaultValue)
        {
            if (restorePersistedValue)
            {
                CurrentValue = GetPersistedInt(DefaultValue);
            }
            else
            {
                CurrentValue = (int) defaultValue;
            }

            // Reads the stored value back, so an ignored key still leaves the label of the stored
            // one.
            Summary = Values[CurrentValue];
        }

        protected virtual void Initialize(Context context)
        {
            // The subclasses shown call this from their constructors before filling Values.
            DialogLayoutResource = Resource.Layout.preference_layout;
        }
    }
}
