/*
 * Push subscription commands: subscribe, unsubscribe, or request the subscription status.
 */
namespace Core.Helpers.PushNotification {
  public enum SubscriptionCommandType {
    SubscribeDevice,
    UnsubscribeDevice,
    RequestSubscriptionStatus
  }
}
