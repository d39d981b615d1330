/*
 * Tries to subscribe or unsubscribe at a URL with a login, a password and a user type, and returns
 * a result code.
 */
using System.Threading.Tasks;

namespace Core.Helpers.PushNotification {
  public interface IPushSubscriptionExecutor {
    Task<PushSubscriptionCommandResult> TrySubscribeAsync(
      string url, string login, string pass, string userType);

    Task<PushSubscriptionCommandResult> TryUnsubscribeAsync(
      string url, string login, string pass, string userType);
  }
}
