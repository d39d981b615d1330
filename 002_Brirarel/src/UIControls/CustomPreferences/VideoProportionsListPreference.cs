/*
 * List preference with three keys, 0 for Auto, 1 for NotSave and 2 for Save, defaulting to 0. The
 * labels are read from LocalizationResource when the preference is built. Every constructor runs
 * Initialize, which sets the dialog layout in the base, then fills Values and DefaultValue.
 */
using Android.Content;
using Core.Helpers.Localization;
using System.Collections.Generic;

namespace Brirarel.UIControls.CustomPreferences
{
    /// <summary>
    /// Диалоговое окно выбора формата сохранения видео в галерею.
    /// </summary>
    public sealed class VideoProportionsListPreference : CustomListPreference
    {
        public VideoProportionsListPreference(System.IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            // The inherited Context property is used because this constructor receives none.
            Initialize(Context);
        }

        public VideoProportionsListPreference(Context context) : base(context)
        {
            Initialize(context);
        }

        public VideoProportionsListPreference(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context);
        }

        public VideoProportionsListPreference(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Initialize(context);
        }

        public VideoProportionsListPreference(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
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
                {0, LocalizationResource.Auto},
                {1, LocalizationResource.NotSave},
                {2, LocalizationResource.Save},
            };

            // Key 0 is used until a choice is stored. The base CurrentValue setter rejects keys
            // other than 0, 1 and 2.
            DefaultValue = 0;
        }
    }
}
