/*
 * Stores a push token and reads it back using the Try pattern.
 */
namespace Core.Helpers.PushNotification {
  public interface IPushTokenProcessor {
    void SetPushToken(string token);
    bool TryGetPushToken(out string deviceToken);
  }
}
