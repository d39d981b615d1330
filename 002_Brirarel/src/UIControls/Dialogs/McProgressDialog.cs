/*
 * Shows a connecting indicator with a cancel button. The back key does not cancel it. The cancel
 * button only raises CancelButtonClicked, and only while Dismissable is true; closing the dialog
 * is left to the subscriber.
 */
using Android.Content;
using Android.OS;
using Android.Widget;
using System;

namespace Brirarel.UIControls.Dialogs
{
    public class McProgressDialog : Android.Support.V7.App.AppCompatDialog
    {
        public bool Dismissable { get; set; } = true;

        public event EventHandler CancelButtonClicked;

        private ImageButton _cancelButton;

        public McProgressDialog(Context context) : base(context, Resource.Style.ProgressDialogStyle)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Loading_control);

            _cancelButton = FindViewById<ImageButton>(Resource.Id.connecting_cancel_button);
            // Reads Dismissable at click time, so it can be switched while the dialog is open.
            _cancelButton.Click += (sender, args) =>
            {
                if (Dismissable)
                {
                    RaiseCancelButtonClicked();
                }
            };

            // The back key then does nothing.
            SetCancelable(false);
            FindViewById<TextView>(Resource.Id.connecting_header).Text = Core.Helpers.Localization.LocalizationResource.Connecting;
        }

        protected virtual void RaiseCancelButtonClicked()
        {
            CancelButtonClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
