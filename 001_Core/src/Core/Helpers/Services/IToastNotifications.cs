/*
 * Shows a toast with the given message text.
 */
namespace Core.Helpers.Services {
  public interface IToastNotifications {
    void ShowToast(string message);
  }
}
