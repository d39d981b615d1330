namespace Core.Helpers.Util
{
    /// <summary>
    /// Tells the platform which screen handles opened push notifications: screens register when
    /// they become current and unregister when they stop being so.
    /// </summary>
    public interface INotificationHandlersRegistrator
    {
        void RegisterCurrentNotificationsHandler(INotificationHandler notificationHandler);

        void UnregisterCurrentNotificationsHandler(INotificationHandler notificationHandler);
    }
}
