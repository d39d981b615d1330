/*
 * Names the four navigation tabs: monitoring, channels, settings and notifications.
 */
namespace Core.Helpers.GUI {
  public enum NavigationTabs {
    MonitoringTab,
    ChannelsTab,
    SettingsTab,
    NotificationsTab
  }
}
