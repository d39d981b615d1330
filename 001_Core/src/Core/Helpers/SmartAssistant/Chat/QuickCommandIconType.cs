/*
 * Icons that a quick command in the assistant chat can show.
 */
namespace Core.Helpers.SmartAssistant.Chat {
  public enum QuickCommandIconType {
    Channel,
    Views,
    User,
    Home,
    Report,
    CheckAll,
    Notification,
    Clock
  }
}
