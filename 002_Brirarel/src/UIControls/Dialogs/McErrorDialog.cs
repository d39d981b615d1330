/*
 * Shows an error alert whose message travels through the fragment's argument bundle and survives
 * recreation through the saved state. OnCreate reads the text, OnCreateDialog builds the alert
 * from it, and pressing OK raises OkButtonClicked.
 */
using Android.OS;
using Android.Support.V4.App;
using System;
using Core.Helpers.Localization;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace Brirarel.UIControls.Dialogs
{
    public class McErrorDialog : DialogFragment
    {
        private static readonly string ErrorDescriptionBundleKey = "com.brirarel.mobile.ErrorDescription";

        private string _errorDescription;

        public event EventHandler OkButtonClicked;

        public static McErrorDialog NewInstance(string errorDescription)
        {
            var dialog = new McErrorDialog();
            var args = new Bundle();
            args.PutString(ErrorDescriptionBundleKey, errorDescription);
            dialog.Arguments = args;
            return dialog;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Saved state wins over the arguments on recreation. With neither present,
            // _errorDescription stays null.
            if (savedInstanceState == null)
            {
                if (Arguments == null)
                {
                    return;
                }

                // A missing key yields the localized Error text as the message.
                _errorDescription = Arguments.GetString(ErrorDescriptionBundleKey, LocalizationResource.Error);
                return;
            }

            _errorDescription = savedInstanceState.GetString(ErrorDescriptionBundleKey, LocalizationResource.Error);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Keeps the text so a recreated dialog shows the same message.
            outState.PutString(ErrorDescriptionBundleKey, _errorDescription);
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Runs after OnCreate, so _errorDescription is already read. The OK button raises
            // OkButtonClicked, and the alert closes on its own after the press.
            return new Android.Support.V7.App.AlertDialog.Builder(Context)
                .SetTitle(LocalizationResource.Error)
                .SetPositiveButton(LocalizationResource.Ok, (sender, args) => RaiseOkButtonClicked())
                .SetMessage(_errorDescription)
                .Create();
        }

        private void RaiseOkButtonClicked()
        {
            OkButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
