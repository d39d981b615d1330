// Stands in for Android.Service.Notification of Mono.Android: a notification as the status bar
// holds it, handed back by NotificationManager.GetActiveNotifications.
namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }

        public Android.App.Notification Notification { get; }
    }
}
