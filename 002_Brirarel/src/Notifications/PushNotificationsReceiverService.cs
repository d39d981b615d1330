/*
 * Handles Firebase data messages: each payload is copied into a Bundle, parsed through
 * AndroidRawPushData and routed by type. Broadcast notifications are shown as their own banners
 * and go no further. Every other accepted message is first re-sent as an in-app broadcast carrying
 * the same Bundle, which the receiver registered by AndroidPushNotificationService picks up. If
 * the message's server still passes the push checks, it is then shown as the single alarm banner
 * and stored in the SQLite notification table. One lock per service instance makes messages be
 * handled one at a time.
 */
using Android.App;
using Android.Content;
using Manager;
using Core.Helpers;
using Core.Helpers.PushNotification;
using Core.Helpers.Storage;
using System;
using DryIoc;
using Firebase.Messaging;
using Brirarel.Controllers;
using Brirarel.Storage;
using Brirarel.Util.UIHelpers;
using Android.OS;

namespace Brirarel.Notifications
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PushNotificationsReceiverService : FirebaseMessagingService
    {
        private readonly object _lockObj = new object();
        private int _broadcastNotificationId = 1;

        // Makes sure the in-app listener and its broadcast receiver exist before the first message
        // is re-broadcast.
        public PushNotificationsReceiverService()
        {
            AndroidPushNotificationService.Init();
        }

        public override void OnMessageReceived(RemoteMessage p0)
        {
            lock (_lockObj)
            {
                try
                {
                    var serversStorage = App.AppContainer?.Resolve<IServersStorage>()
                       ?? new ServersStorage(AndroidApplicationManager.Log);
                    Bundle notificationBundle = ConvertDataToBundle(p0.Data);
                    IRawPushData data = new AndroidRawPushData(notificationBundle, serversStorage);
                    var notificationMessage = data.GetMessage() as AndroidNotificationMessage;
                    // Anything that is not an AndroidNotificationMessage, or that reports itself
                    // as empty, is dropped here without a broadcast or a banner.
                    if (notificationMessage == null || notificationMessage.IsEmpty) return;
                    if (notificationMessage.NotificationType == NotificationType.BroadcastNotification)
                    {
                        PushBroadcastNotification(notificationMessage);
                        return;
                    }
                    // The broadcast goes out before the server check below, so in-app listeners
                    // get the message even when no banner is shown for it.
                    var intent = new Intent(Util.IntentExtrasKeys.Broadcast);
                    intent.PutExtra(Util.IntentExtrasKeys.PushNotification, notificationBundle);
                    SendBroadcast(intent);
                    Guid serverId = notificationMessage.SenderId;
                    string userName = notificationMessage.UserName;
                    var serverModel = string.IsNullOrEmpty(userName) ? serversStorage.GetServerByServerId(serverId, false)
                                                                     : serversStorage.FindServer(serverId, userName);
                    if (serverModel == null
                        || !serverModel.IsPushNotificationActive
                        || !serverModel.ServerConfig.EnabledFeatures.CanReceivePush) return;
                    PushCctvNotification(notificationMessage);
                    // data.GetMessage returns the same object as notificationMessage, so the
                    // stored record matches the banner just posted.
                    SqLiteDatabaseManager.Instance.InsertNotification(this, data.GetMessage());
                }
                catch (Exception ex)
                {
                    AndroidApplicationManager.Log.LogError(ex, "1058BBCF-CDE3-4524-9191-E65816B227E0", "Couldn't show banner in notification center", true);
                }
            }
        }

        // Each call posts under the current id and then increments it. Since ids start at 1,
        // broadcast banners do not reuse the alarm banner's id 0 until the counter wraps, and a
        // new service instance starts again from 1.
        private void PushBroadcastNotification(AndroidNotificationMessage notificationMessage)
        {
            var manager = (NotificationManager)GetSystemService(NotificationService);
            var notification = DesignCreator.CreateBroadcastNotificationBanner(
                                            this,
                                            manager,
                                            notificationMessage.Body,
                                            notificationMessage.AttachedData);
            manager.Notify(_broadcastNotificationId, notification);
            _broadcastNotificationId += 1; //применим разные id, чтобы показывать сразу все широковещательные уведомления
        }

        private void PushCctvNotification(AndroidNotificationMessage notificationMessage)
        {
            var manager = (NotificationManager)GetSystemService(NotificationService);
            PendingIntent fullscreenIntent = CreateFullscreenIntent(notificationMessage);
            var notification =
                DesignCreator.CreateCctvNotificationBanner(this, manager, fullscreenIntent,
                notificationMessage.SenderName, notificationMessage.Body, shouldDecorateBanner: true);
            const int fixedNotificationId = 0; //вывод одного тревожного уведомления
            manager.Notify(fixedNotificationId, notification);
        }

        // The tap target opens FullscreenActivity with the server, sender, camera and time of this
        // alarm.
        private PendingIntent CreateFullscreenIntent(AndroidNotificationMessage message)
        {
            Intent showFullscreenActivity = new Intent(this, typeof(FullscreenActivity));
            showFullscreenActivity.PutExtra(FullscreenActivity.ServerIdBundleKey, message.ServerId.ToString());
            showFullscreenActivity.PutExtra(FullscreenActivity.SenderIdBundleKey, message.SenderId.ToString());
            showFullscreenActivity.PutExtra(FullscreenActivity.CameraIdBundleKey, message.SubjectId.ToString());
            // Passed as ToBinary so that the activity can restore the exact DateTime, including
            // its Kind.
            showFullscreenActivity.PutExtra(FullscreenActivity.ArchiveTimestampBundleKey, message.Timestamp.ToBinary());
            // Request code 0 with CancelCurrent means each new alarm cancels the previous
            // PendingIntent, so only the latest alarm's extras reach the activity.
            return PendingIntent.GetActivity(this, 0, showFullscreenActivity, PendingIntentFlags.CancelCurrent);
        }

        // Copies each payload entry as a string extra under its own key. An empty payload gives an
        // empty Bundle, which AndroidRawPushData treats as a CCTV message with an empty server id.
        private static Bundle ConvertDataToBundle(System.Collections.Generic.IDictionary<string, string> data)
        {
            Bundle notificationBundle = new Bundle();
            foreach (var item in data)
            {
                notificationBundle.PutString(item.Key, item.Value);
            }
            return notificationBundle;
        }
    }
}
