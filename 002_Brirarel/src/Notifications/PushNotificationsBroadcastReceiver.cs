/*
 * Receives the app's own push broadcasts and rebuilds an AndroidRawPushData from the Bundle stored
 * under Util.IntentExtrasKeys.PushNotification. It forwards the result through
 * OnBroadcastNotificationReceived and ignores intents that lack that Bundle.
 */
using Android.App;
using Android.Content;
using Manager;
using Core.Helpers;
using Core.Helpers.PushNotification;
using Core.Helpers.Storage;
using System;
using DryIoc;

namespace Brirarel.Notifications
{
    public class PushNotificationsBroadcastReceiver : BroadcastReceiver
    {
        public event Action<IRawPushData> OnBroadcastNotificationReceived;

        public override void OnReceive(Context context, Intent intent)
        {
            var bundle = intent.GetBundleExtra(Util.IntentExtrasKeys.PushNotification);
            if (bundle == null)
            { return; }
            // Falls back to a new ServersStorage when the app container is not built yet or
            // resolves nothing, so parsing still has server data to check against.
            var serversStorage = App.AppContainer?.Resolve<IServersStorage>()
                                            ?? new ServersStorage(AndroidApplicationManager.Log);
            IRawPushData data = new AndroidRawPushData(bundle, serversStorage);
            RaiseBroadcastNotificationReceived(data);
        }

        private void RaiseBroadcastNotificationReceived(IRawPushData data)
        {
            OnBroadcastNotificationReceived?.Invoke(data);
        }
    }
}
