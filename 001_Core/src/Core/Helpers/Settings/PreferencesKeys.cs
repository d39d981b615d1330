/*
 * Constant strings that name stored preferences and shared storage sets; nothing here reads or
 * writes them.
 */
namespace Core.Helpers.Settings {
  public static class PreferencesKeys {
    /// <summary>
    /// These strings are the stored names themselves, so wherever data was saved under one,
    /// changing the string leaves that data unread.
    /// </summary>
    public const string PrefPreventSleepKey = "pref_wakelock";
    public const string ServersSharedName = "Servers";
    public const string ViewsSharedName = "Views";
    /// <summary>
    /// Several values differ from their constant names; for example, PrefLastShowViewKey is
    /// last_shown_grid_id, so search by value when tracing saved data.
    /// </summary>
    public const string PrefLastShowViewKey = "last_shown_grid_id";
    public const string PrefIsDisplayMediaInfoActiveKey = "is_frame_info_active_id";
    public const string PrefAutoConnectionServerKey = "last_connected_server_id";
    public const string PrefMetricaEnabledKey = "pref_metrica_enabled";
    public const string PrefIsFirstRunKey = "pref_first_run";
    public const string IsSilentMode = "pref_is_silent_mode";
    public const string PrefFpsFullscreenKey = "pref_fps_fullscreen";
    public const string PrefStreamTypeKey = "pref_last_stream_type";
    public const string PrefFpsMultipictureKey = "pref_fps_multipicture";
    public const string PrefAlwaysTranscodeToMjpeg = "pref_use_h264";
    public const string PrefProportionKey = "pref_proportions";
    public const string PrefHideStatusBarKey = "pref_hide_bar";
    public const string PrefLanguageKey = "pref_language";
    public const string DeviceIdKey = "user_id";
    /// <summary>
    /// The migration flag key must keep its value for the same reason as the other keys.
    /// </summary>
    public const string SettingsMigrationFlagKey = "settings_migration_flag";
    public const string VideoBufferingKey = "video_buffering";
    public const string LastSelectedServersTabKey = "last_selected_servers_tab";
    public const string IsViewsPanelVisibleKey = "is_views_panel_visible";
  }
}
