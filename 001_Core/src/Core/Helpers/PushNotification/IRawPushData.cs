/*
 * Raw push payload that yields an INotificationMessage through GetMessage.
 */
namespace Core.Helpers.PushNotification {
  public interface IRawPushData {
    INotificationMessage GetMessage();
  }
}
