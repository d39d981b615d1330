/*
 * String keys for navigation parameters: a push notification and restored app instance state.
 */
namespace Core.Helpers.Services {
  public static class NavigationParameterKeys {
    public const string PushNotificationKey = "PushNotification";
    public const string RestoredAppInstanceState = "RestoredAppInstanceState";
  }
}
