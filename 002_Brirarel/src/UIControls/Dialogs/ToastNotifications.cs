/*
 * Shows a long Snackbar with the message on the content view of the activity
 * Plugin.CurrentActivity reports. Any exception raised while finding that view or showing the bar
 * is logged with the message and not rethrown.
 */
using Android.Support.Design.Widget;
using Core.Helpers.Logging;
using Core.Helpers.Services;
using Plugin.CurrentActivity;

namespace Brirarel.UIControls.Dialogs
{
    public class ToastNotifications : IToastNotifications
    {
        private readonly ILogger _logger;

        public ToastNotifications(ILogger logger)
        {
            _logger = logger;
        }

        public void ShowToast(string message)
        {
            try
            {
                Snackbar.Make(CrossCurrentActivity.Current.Activity.FindViewById(Android.Resource.Id.Content), message,
                    Snackbar.LengthLong).Show();
            }
            catch (System.Exception ex)
            {
                _logger.LogError(ex, "eba0cb6a-8cc7-4f7c-83e2-e845967d2a69",
                    $"fail to show toast with message: {message}", false);
            }
        }
    }
}
