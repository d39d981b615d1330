/*
 * Gets and saves the app and video settings and resets the video settings. It has a change event
 * for each kind of setting.
 */
using System;

namespace Core.Helpers.Settings {
  public interface IAppSettingsManager {
    event EventHandler VideoSettingsChanged;
    event EventHandler<AppSettings> AppSettingsChanged;
    AppSettings GetSettings();
    VideoSettings GetVideoSettings();
    void SaveSettings(AppSettings settings);
    void SaveVideoSettings(VideoSettings videoSettings);
    void ResetVideoSettings();
  }
}
