/*
 * Outcomes of a push subscription command; Unknown is the default value, 0.
 */
namespace Core.Helpers.PushNotification {
  public enum PushSubscriptionCommandResult {
    Unknown,
    NoDeviceToken,
    Fail,
    Success
  }
}
