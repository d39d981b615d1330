/*
 * Builds Android notification banners and a progress dialog. Both banner builders first resolve a
 * channel id. On API 26 and later, the default channel is looked up by its resource id and created
 * with high importance if absent; older releases get an empty id. CCTV banners open the given
 * pending intent and can switch to an inbox style listing unviewed push messages. Broadcast
 * banners open the attached link with a view intent.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.App;
using Android.OS;
using System.Linq;
using Core.Helpers.PushNotification;
using Brirarel.Models;
using Brirarel.UIControls.Additional;
using Core.Helpers.Localization;

namespace Brirarel.Util.UIHelpers
{
    public static class DesignCreator
    {
        public static Notification CreateCctvNotificationBanner (Context context,
            NotificationManager notificationManager, PendingIntent intent, string notificationTitle, 
            string notificationBody, bool shouldDecorateBanner = false)
        {
            var channelName = GetNotificationChannel(context, notificationManager);
            var builder = new NotificationCompat.Builder(context, channelName)
                .SetContentTitle(notificationTitle)
                .SetContentText(notificationBody)
                .SetAutoCancel(true)
                .SetContentIntent(intent)
                .SetSmallIcon(Resource.Drawable.notification_tempate_icon_low)
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon))
                .SetPriority((int) NotificationPriority.High)
                .SetDefaults((int) NotificationDefaults.Sound)
                .SetVibrate(new long[]{});

            if (!shouldDecorateBanner)
            {
                return builder.Build();
            }

            var notViewedMessagesCount = PushLogModel.Instance.Messages.Count(m => !m.IsViewed);
            // Inbox style applies only with two or more unviewed messages. With zero or one, the
            // banner keeps the title and body passed in.
            if (notViewedMessagesCount > 1)
            {
                DecorateBannerWithInboxStyle(builder);
            }

            return builder.Build();
        }

        public static Notification CreateBroadcastNotificationBanner(Context context,
            NotificationManager notificationManager, string description, string attachedLink)
        {
            var channelName = GetNotificationChannel(context, notificationManager);

            var intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(attachedLink));
            // Uses request code 0 with UpdateCurrent, so an existing matching PendingIntent is
            // reused and its extras are replaced.
            var pendingIntent = PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.UpdateCurrent);

            return new NotificationCompat.Builder(context, channelName)
                .SetContentTitle(description)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .SetSmallIcon(Resource.Drawable.notification_tempate_icon_low)
                .SetLargeIcon(BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.icon))
                .SetPriority((int)NotificationPriority.High)
                .SetDefaults((int)NotificationDefaults.Sound)
                .SetVibrate(new long[] { })
                .Build();
        }

        private static void DecorateBannerWithInboxStyle(NotificationCompat.Builder notificationBuilder)
        {
            var pushLogModel = PushLogModel.Instance;
            var inboxStyle = new NotificationCompat.InboxStyle();
            // ToList takes a snapshot, and the Where stays deferred over it. Each Count() re-runs
            // the filter on that snapshot.
            var notViewedMessages = pushLogModel.Messages.ToList().Where(message => !message.IsViewed);
            // Holds the first entry of Messages, viewed or not. First cannot fail here, because
            // callers arrive only after at least two unviewed messages were counted.
            INotificationMessage lastMessage = pushLogModel.Messages.First();

            // With 5 unviewed messages, the title is "5" followed by the localized suffix.
            notificationBuilder.SetContentTitle(notViewedMessages.Count().ToString() +
                                                LocalizationResource.NotViewedNotifications);
            notificationBuilder.SetContentText(lastMessage.SenderName + ", " + lastMessage.SubjectName + ": " + lastMessage.Body);

            var shownMessages = notViewedMessages;
            // With 5 unviewed messages, 3 lines are shown and the summary reads "+2 more". With 2,
            // both are shown and no summary is set.
            if (notViewedMessages.Count() > 3)
            {
                shownMessages = notViewedMessages.Take(3);
            }

            foreach (var message in shownMessages)
            {
                inboxStyle.AddLine(message.SenderName +", " + message.SubjectName + ": " + message.Body);
            }

            var restCount = notViewedMessages.Count() - shownMessages.Count();
            if (restCount > 0)
            {
                inboxStyle.SetSummaryText(string.Format("+{0} more", restCount));
            }

            notificationBuilder.SetStyle(inboxStyle);
        }

        public static CustomProgressDialog CreateProgressDialog (Context context, string title, string message)
        {
            var result = new CustomProgressDialog(context, title, message);
            result.DismissEvent +=  (o, e) => { };

            return result;
        }

        private static NotificationChannel GetDefaultNotificationChannel(Context context, NotificationManager notificationManager)
        {
            var channelName = context.GetString(Resource.String.default_notification_channel_id);
            var channel = notificationManager.GetNotificationChannel(channelName);
            if (channel != null)
            {
                return channel;
            }

            channel = CreateDefaultNotificationChannel(context, channelName);
            // The channel is created only when absent, and an app cannot later change the
            // importance of an existing channel.
            notificationManager.CreateNotificationChannel(channel);
            return channel;
        }

        private static NotificationChannel CreateDefaultNotificationChannel(Context context, string channelName)
        {
            var channelDescription = context.GetString(Resource.String.default_notification_channel_description);
            var notificationImportance = NotificationImportance.High;

            return new NotificationChannel(channelName, channelDescription, notificationImportance);
        }

        private static string GetNotificationChannel(Context context, NotificationManager notificationManager)
        {
            var sdk = (int)Build.VERSION.SdkInt;
            // Notification channels exist only from API 26. Below that, NotificationCompat ignores
            // the empty channel id.
            return sdk >= 26
                ? GetDefaultNotificationChannel(context, notificationManager).Id
                : string.Empty;
        }
    }
}
