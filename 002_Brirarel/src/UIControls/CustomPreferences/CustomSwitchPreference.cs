/*
 * Preference row with a SwitchCompat whose checked state is a persisted bool. Each bind captures
 * the switch and syncs it to the stored value. A tap on the switch stores its new state through a
 * click listener, and a tap on the row flips the switch by hand and stores that. Storing goes
 * through PersistBoolean only, so no change listener or event is called here.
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
using Java.Lang;
using Object = Java.Lang.Object;

namespace Brirarel.UIControls.CustomPreferences
{
  
    public class CustomSwitchPreference : Preference
{
      
        public bool DefaultValue { get; set; }

        /// <summary>
        /// Setting this does not touch the switch, so code that sets it syncs _switch itself, as
        /// OnSetInitialValue does.
        /// </summary>
        public bool CurrentValue
        {
            get => GetPersistedBoolean(DefaultValue);
            set
            {
                PersistBoolean(value);
            }
        }

        /// <summary>
        /// Switch of the last bound row. It is null before the first bind or when the widget layout
        /// has no WidgetSwitch.
        /// </summary>
        private SwitchCompat _switch;

        public CustomSwitchPreference(System.IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            Initialize();
        }

        public CustomSwitchPreference(Context context)
            : base(context)
        {
            Initialize();
        }

        public CustomSwitchPreference(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public CustomSwitchPreference(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Initialize();
        }
        
        public CustomSwitchPreference(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize();
        }

        protected override Object OnGetDefaultValue(TypedArray aValue, int index)
        {
            // Uses the XML default attribute when present, otherwise DefaultValue.
            return aValue.GetBoolean(index, DefaultValue);
        }

        protected override void OnSetInitialValue(bool restorePersistedValue, Object defaultValue)
        {
            if (restorePersistedValue)
            {
                CurrentValue = GetPersistedBoolean(DefaultValue);
            }
            else
            {
                CurrentValue = (bool) defaultValue;
            }

            // This can run before any bind, so the switch is synced only when one exists. The next
            // bind syncs it anyway.
            if (_switch != null)
            {
                _switch.Checked = CurrentValue;
            }
        }

        public override void OnBindViewHolder(PreferenceViewHolder holder)
        {
            base.OnBindViewHolder(holder);

            // WidgetSwitch comes from the widget layout set in Initialize.
            _switch = holder.FindViewById(Resource.Id.WidgetSwitch) as SwitchCompat;

            if (_switch == null)
            {
                return;
            }

            _switch.Checked = CurrentValue;

            // The view may be recycled between preferences, so the single click listener is
            // replaced on each bind and reads the state of the clicked switch.
            _switch.SetOnClickListener(new SwitchClickListener(this));
        }

        private void Initialize()
        {
            // Each constructor calls this to set the widget layout that contains WidgetSwitch.
            WidgetLayoutResource = Resource.Layout.preference_layout_with_switch;
        }

        /// <summary>
        /// Extends Java.Lang.Object so it can be handed to Java as an IOnClickListener.
        /// </summary>
        private class SwitchClickListener : Object, View.IOnClickListener
        {
            private readonly CustomSwitchPreference _owner;

            public SwitchClickListener(CustomSwitchPreference owner)
            {
                _owner = owner;
            }

            public void OnClick(View v)
            {
                // A CompoundButton toggles itself before its click listener runs, so Checked
                // already holds the new state.
                if (v is CompoundButton button)
                {
                    _owner.CurrentValue = button.Checked;
                }
            }
        }

        /// <summary>
        /// Handles a tap on the row outside the switch. The switch is flipped by hand, for example
        /// from off to on, and the new state is stored. Before any bind nothing changes.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();

            if (_switch == null)
            {
                return;
            }

            _switch.Checked = !_switch.Checked;

            CurrentValue = _switch.Checked;
        }
    }
}
