/*
 * Raises PushNotificationReceived with an INotificationMessage.
 */
using System;

namespace Core.Helpers.PushNotification {
  public interface IPushNotificationService {
    event Action<INotificationMessage> PushNotificationReceived;
  }
}
