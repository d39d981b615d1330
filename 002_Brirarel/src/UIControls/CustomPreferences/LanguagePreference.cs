/*
 * List preference for the app language with two keys, 0 for Russian and 1 for English, defaulting
 * to 1. Every constructor runs Initialize after the base constructor. Initialize sets the dialog
 * layout through the base, then fills Values with labels from LocalizationResource and sets
 * DefaultValue.
 */
using Android.Content;
using Core.Helpers.Localization;
using Core.Helpers.Storage;
using System;
using System.Collections.Generic;

namespace Brirarel.UIControls.CustomPreferences
{
       /// <summary>
    /// Диалоговое окно выбора языка приложения.
    /// </summary>
    public sealed class LanguagePreference : CustomListPreference
    {
        public LanguagePreference(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            // This constructor receives no context, so the inherited Context property of the
            // wrapped object is passed.
            Initialize(Context);
        }

        public LanguagePreference(Context context) : base(context)
        {
            Initialize(context);
        }

        public LanguagePreference(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public LanguagePreference(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize(context);
        }

        public LanguagePreference(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize(context);
        }

        public override Dictionary<int, string> Values { get; set; }

        public override int DefaultValue { get; set; }

        protected override void Initialize(Context context)
        {
            base.Initialize(context);

            Values = new Dictionary<int, string>
            {
                { 0, LocalizationResource.Russian },
                { 1, LocalizationResource.English },
            };

            // Key 1 shows the English label. The base CurrentValue setter rejects any key other
            // than 0 or 1.
            DefaultValue = 1;
        }

    }
}
