/*
 * Front for push notifications. It gives the device token, subscribes or unsubscribes a server,
 * lists, removes and clears messages, and sends device info to the push server.
 * NotificationReceived reports incoming messages.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Helpers.Storage;

namespace Core.Helpers.PushNotification {
  public interface IPushNotificationsService {
    event EventHandler<INotificationMessage> NotificationReceived;
    string GetToken();
    Task<PushSubscriptionCommandResult> SubscribeToServerAsync(IServer server);
    Task<PushSubscriptionCommandResult> UnSubscribeToServerAsync(IServer server);
    IEnumerable<INotificationMessage> GetAllNotifications();
    void RemoveMessage(INotificationMessage message);
    Task SendDeviceInfoToPushServer();
    void ClearAll();
  }
}
