/*
 * Implements the push-notification service interface with no behaviour. The token is an empty
 * string, and subscribe and unsubscribe report success without contacting any server. The message
 * list is always empty, and removing messages, clearing them and sending device info do nothing.
 * NotificationReceived is declared but never raised here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Helpers.Storage;


namespace Core.Helpers.PushNotification
{

    /// <summary>
    /// Мок-сервис уведомлений
    /// </summary>
    public class DummyPushNotificationService : IPushNotificationsService
    {
        public event EventHandler<INotificationMessage> NotificationReceived;

        public string GetToken()
        {
            return string.Empty;
        }

        public async Task<PushSubscriptionCommandResult> SubscribeToServerAsync(IServer server)
        {
            return PushSubscriptionCommandResult.Success;
        }

        public async Task<PushSubscriptionCommandResult> UnSubscribeToServerAsync(IServer server)
        {
            return PushSubscriptionCommandResult.Success;
        }

        public IEnumerable<INotificationMessage> GetAllNotifications()
        {
            // A new empty array is returned on each call, so callers can enumerate the result
            // without a null check.
            return new INotificationMessage[] { };
        }

        public void RemoveMessage(INotificationMessage message)
        { }

        public async Task SendDeviceInfoToPushServer()
        { }

        public void ClearAll()
        { }

    }
}
