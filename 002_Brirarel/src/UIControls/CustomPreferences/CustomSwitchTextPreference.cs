/*
 * Preference row with a switch and a text area whose checked state is a persisted bool. Setting
 * CurrentValue stores the value and mirrors it on the bound switch. A tap on the switch or on the
 * text layout stores the new state and raises SwitchToggled with it. Subscribers therefore hear
 * about taps only, not about values set in code.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Preferences;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;

namespace Brirarel.UIControls.CustomPreferences
{
  
    public class CustomSwitchTextPreference : Preference
    {
        /// <summary>
        /// Carries the stored value after a tap. It is not raised by OnSetInitialValue or by
        /// setting CurrentValue directly.
        /// </summary>
        public event Action<bool> SwitchToggled;
        
        /// <summary>
        /// Before the first bind the setter only persists, and the next bind reads the stored
        /// value.
        /// </summary>
        public bool CurrentValue
        {
            get => GetPersistedBoolean(DefaultValue);
            set
            {
                PersistBoolean(value);

                SetSwitchValue(value);
            }
        }

        public bool DefaultValue { get; set; }

        /// <summary>
        /// Both views come from the last bind, and clicks are wired only when both exist in the
        /// layout.
        /// </summary>
        private SwitchCompat _switch;
        private LinearLayout  _layout;

        public CustomSwitchTextPreference(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        public CustomSwitchTextPreference(Context context)
            : base(context)
        {
            Initialize();
        }

        public CustomSwitchTextPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public CustomSwitchTextPreference(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }
        
        public CustomSwitchTextPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);

            _switch = holder.FindViewById(Resource.Id.WidgetSwitch) as SwitchCompat;
            _layout = holder.FindViewById(Resource.Id.layout_widget) as LinearLayout;

            // If either view is missing no handlers are attached, so taps on the row do nothing.
            if (_switch == null || _layout == null)
            {
                return;
            }

            _switch.Checked = CurrentValue;

            // Handlers are detached before being attached, so a row bound more than once still
            // runs each handler once per click.
            _switch.Click -= OnSwitchClick;
            _switch.Click += OnSwitchClick;

            _layout.Click -= OnLayoutClick;
            _layout.Click += OnLayoutClick;
        }

        protected override Java.Lang.Object OnGetDefaultValue(TypedArray aValue, int index)
        {
            return aValue.GetBoolean(index, DefaultValue);
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Java.Lang.Object defaultValue)
        {
            if (restorePersistedValue)
            {
                CurrentValue = GetPersistedBoolean(DefaultValue);
            }
            else
            {
                CurrentValue = (bool) defaultValue;
            }

            // Repeats the sync the setter already did. Both do nothing before the first bind.
            SetSwitchValue(CurrentValue);

            // Each call of OnSetInitialValue adds another PreferenceChange subscription.
            PreferenceChange += OnPreferenceChanged;
        }
        private void Initialize()
        {
            WidgetLayoutResource = Resource.Layout.preference_layout_with_switch_and_text;
        }

        private void OnSwitchClick(object sender, System.EventArgs args)
        {
            // The switch toggles itself before Click fires, so Checked is already the new state.
            CurrentValue = _switch.Checked;
                
            SwitchToggled?.Invoke(CurrentValue);
        }
        
        /// <summary>
        /// Flips the bound switch instead of setting it from the value in e. With no bound switch
        /// nothing happens.
        /// </summary>
        private void OnPreferenceChanged(object sender, PreferenceChangeEventArgs e)
        {
            if (_switch != null)
            {
                _switch.Checked = ! _switch.Checked;
            }
        }

        /// <summary>
        /// Attached only after _switch was found, so it is non-null here. The tap flips the switch
        /// by hand, for example from on to off, then stores and reports that state.
        /// </summary>
        private void OnLayoutClick(object sender, System.EventArgs e)
        {
            _switch.Checked = ! _switch.Checked;

            CurrentValue = _switch.Checked;

            SwitchToggled?.Invoke(CurrentValue);
        }

        /// <summary>
        /// Does nothing before the first bind, and the next bind reads CurrentValue instead.
        /// </summary>
        private void SetSwitchValue(bool value)
        {
            if (_switch != null)
            {
                _switch.Checked = value;
            }
        }
    }
}
