using Core.Helpers.PushNotification;

namespace Core.Helpers.Util
{
    /// <summary>
    /// A screen that acts on a push notification the user opened while it is the current one.
    /// </summary>
    public interface INotificationHandler
    {
        void HandleNotification(INotificationMessage message);
    }
}
