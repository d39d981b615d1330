/*
 * Store of notification messages: list all of them, remove one, or clear them all.
 */
using System.Collections.Generic;

namespace Core.Helpers.PushNotification {
  public interface IPushNotificationsStorage {
    IEnumerable<INotificationMessage> GetAll();
    void RemoveMessage(INotificationMessage message);
    void ClearAll();
  }
}
