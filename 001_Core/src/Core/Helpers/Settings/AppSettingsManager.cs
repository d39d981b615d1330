/*
 * Stores application and video settings in Xamarin.Essentials Preferences, one key per property,
 * and maps them to AppSettings and VideoSettings objects. Each read builds a fresh object and uses
 * a default for any missing key. Each save first compares against the stored values to report only
 * the changed fields, then writes every key and raises a change event. Most keys live in the
 * default preference store, while the last server id and last view id live in the separate
 * "Servers" and "Views" stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Helpers;
using Core.Helpers.Helpers;
using Xamarin.Essentials;
using static SharedLogic.Rebranding;
using static SharedLogic.YandexMetricaReporter;

namespace Core.Helpers.Settings
{
	public class AppSettingsManager : IAppSettingsManager
	{
		/// <summary>
		/// Fallback values used whenever a preference key has never been written.
		/// </summary>
		public const int DefaultOrientation = 0;
		public const bool DefaultDemoServersAlreadyCreated = false;
		public const bool DefaultCamerasWasSortedByConfigurationOrder = true;
		public const bool DefaultWasServerViewInfoShown = false;
		public const int DefaultServersTab = 0;
		public const bool DefaultIsViewsPanelVisible = true;
		private const bool DefaultIsDisplayMediaInfoActive = false;
		private const bool DefaultAlwaysTranscodeToMjpeg = false;
		private const bool DefaultHideStatusBar = false;
		private const bool DefaultPreventSleep = false;
		private const int DefaultMultipictureFps = 4;
		private const int DefaultFullscreenFps = 10;
		private const int DefaultProportions = 2;
		private const int DefaultStreamType = 2;
		private const bool DefaultMetricaEnabled = false;
		private const bool DefaultIsFirstRun = true;
		private const bool DefaultIsSilentMode = false;
		private const bool DefaultVideoBufferingEnabled = true;

		/// <summary>
		/// Raised after SaveVideoSettings has written its keys. No data is passed, so subscribers
		/// must call GetVideoSettings to see the new values.
		/// </summary>
		public event EventHandler VideoSettingsChanged;
		/// <summary>
		/// Raised after SaveSettings, carrying the object that was just saved.
		/// </summary>
		public event EventHandler<AppSettings> AppSettingsChanged;

		public AppSettings GetSettings()
		{
			// Language is stored as its int value. An unset key falls back to the first entry of
			// AvailableLanguages.
			Language lang = (Language) Preferences.Get("pref_language", (int)AvailableLanguages.First());

			// Both ids are stored as strings in their own named stores. When unset, they default
			// to the text of Guid.Empty.
			var lastConnectedServer = Preferences.Get("last_connected_server_id", $"{Guid.Empty}",
				"Servers");
			var lastViewName = Preferences.Get("last_shown_grid_id", $"{Guid.Empty}",
				"Views");

			// Guid.Parse throws if the stored "last_shown_grid_id" text is not a GUID. The server
			// id is kept as raw text and never parsed.
			var settings = new AppSettings()
                           {
                               LastShowViewId = Guid.Parse(lastViewName),
                               AutoConnectionServerId = lastConnectedServer,
                               HideBar = Preferences.Get("pref_hide_bar", DefaultHideStatusBar),
                               WakeLock = Preferences.Get("pref_wakelock", DefaultPreventSleep),
                               IsYandexMetricaEnabled = Preferences.Get("pref_metrica_enabled", DefaultMetricaEnabled),
                               Language = lang,
                               IsFirstRun = Preferences.Get("pref_first_run", DefaultIsFirstRun),
                               IsSilentMode = Preferences.Get("pref_is_silent_mode", DefaultIsSilentMode),
                               IsVideoBufferingEnabled = Preferences.Get("video_buffering", DefaultVideoBufferingEnabled),
                               LastSelectedServersTab = Preferences.Get("last_selected_servers_tab", DefaultServersTab),
                               IsViewsPanelVisible = Preferences.Get("is_views_panel_visible", DefaultIsViewsPanelVisible),
			};

			return settings;
		}

		/// <summary>
		/// Builds a new VideoSettings on every call. The enums are stored as ints and cast back
		/// here, so missing keys give the int defaults cast to ProportionMode and StreamType.
		/// </summary>
		public VideoSettings GetVideoSettings()
		{
			var proportions = (ProportionMode) Preferences.Get("pref_proportions", DefaultProportions);

			return new VideoSettings
			{
				IsDisplayMediaInfoActive = Preferences.Get("is_frame_info_active_id", DefaultIsDisplayMediaInfoActive),
				FpsFullscreen = Preferences.Get("pref_fps_fullscreen", DefaultFullscreenFps),
				FpsMultipicture = Preferences.Get("pref_fps_multipicture", DefaultMultipictureFps),
				Transcoding = Preferences.Get("pref_use_h264", DefaultAlwaysTranscodeToMjpeg),
				VideoProportions = proportions,
                LastSelectedStreamType = (StreamType)Preferences.Get("pref_last_stream_type", DefaultStreamType),
			};
		}

		/// <summary>
		/// Order matters: the report reads the old values that are still stored, so it must run
		/// before the writes below. Nothing is validated before writing.
		/// </summary>
		public void SaveVideoSettings(VideoSettings videoSettings)
		{
            SendVideoSettingsYandexMetricaReport(videoSettings);

			Preferences.Set("is_frame_info_active_id", videoSettings.IsDisplayMediaInfoActive);
			Preferences.Set("pref_fps_multipicture", videoSettings.FpsMultipicture);
			Preferences.Set("pref_fps_fullscreen", videoSettings.FpsFullscreen);
			Preferences.Set("pref_last_stream_type", (int)videoSettings.LastSelectedStreamType);
			Preferences.Set("pref_use_h264", videoSettings.Transcoding);
			Preferences.Set("pref_proportions", (int) videoSettings.VideoProportions);

			// Fires only after all keys are written, so handlers that read the settings again see
			// the new values.
			VideoSettingsChanged?.Invoke(this, EventArgs.Empty);
		}

		public void SaveSettings(AppSettings settings)
		{
			SendYandexMetricaReport(settings);

			// Writes to the same named stores that GetSettings reads from. Writing to the default
			// store instead would leave the read side seeing the old value.
			Preferences.Set("last_shown_grid_id", settings.LastShowViewId.ToString(), "Views");
			Preferences.Set("last_connected_server_id", settings.AutoConnectionServerId, "Servers");
			Preferences.Set("pref_hide_bar", settings.HideBar);
            Preferences.Set("pref_wakelock", settings.WakeLock);
			// Language goes back as its int, matching the cast in GetSettings.
			Preferences.Set("pref_language", (int) settings.Language);
			Preferences.Set("pref_metrica_enabled", settings.IsYandexMetricaEnabled);
			Preferences.Set("pref_first_run", settings.IsFirstRun);
			Preferences.Set("pref_is_silent_mode", settings.IsSilentMode);
			Preferences.Set("video_buffering", settings.IsVideoBufferingEnabled);
			Preferences.Set("last_selected_servers_tab", settings.LastSelectedServersTab);
			Preferences.Set("is_views_panel_visible", settings.IsViewsPanelVisible);

			AppSettingsChanged?.Invoke(this, settings);
		}

		/// <summary>
		/// Writes fixed defaults straight to preferences for five video keys, plus
		/// "video_buffering", the key that also backs AppSettings.IsVideoBufferingEnabled. It sends
		/// no report, raises no event and leaves the stored stream type as it is.
		/// </summary>
		public void ResetVideoSettings()
		{
			Preferences.Set("is_frame_info_active_id", false);
			Preferences.Set("pref_use_h264", false);
			Preferences.Set("pref_fps_multipicture", DefaultMultipictureFps);
			Preferences.Set("pref_fps_fullscreen", DefaultFullscreenFps);
			Preferences.Set("pref_proportions", DefaultProportions);
			Preferences.Set("video_buffering", true);
		}

		/// <summary>
		/// Builds a map holding only the fields that differ from the stored values. For example, if
		/// HideBar was false and is saved as true with nothing else changed, the map is {"hideBar":
		/// "True"}. Only four fields are compared.
		/// </summary>
		private void SendYandexMetricaReport(AppSettings settings)
		{
            //отправляем репорт только при изменении настроек. В противном случае репорты будут отправляться постоянно
            //при запуске приложения, т.к. сохранение настроек в фоне происходит при старте
            var oldSettings = GetSettings();

            var params1 = new Dictionary<string, string>();
            if (settings.HideBar != oldSettings.HideBar)
                params1.Add("hideBar", settings.HideBar.ToString());

            if (settings.WakeLock != oldSettings.WakeLock)
                params1.Add("wakeLock", settings.WakeLock.ToString());

            if (settings.Language != oldSettings.Language)
                params1.Add("language", settings.Language.ToString());

            if (settings.IsVideoBufferingEnabled != oldSettings.IsVideoBufferingEnabled)
                params1.Add("isVideoBufferingEnabled", settings.IsVideoBufferingEnabled.ToString());

            if (params1.Any())
                ReportEvent("Изменил настройки", params1);
		}

        /// <summary>
        /// Follows the same change-only pattern over all six video fields. For example,
        /// FpsMultipicture stored as 4 and saved as 10 adds "fpsMultipicture": "10", and enums are
        /// reported by their member names.
        /// </summary>
        private void SendVideoSettingsYandexMetricaReport(VideoSettings videoSettings)
        {
            //отправляем репорт только при изменении настроек. В противном случае репорты будут отправляться постоянно
			//при запуске приложения, т.к. сохранение настроек в фоне происходит при старте
			var oldSettings = GetVideoSettings();

            var params1 = new Dictionary<string, string>();
            if (videoSettings.IsDisplayMediaInfoActive != oldSettings.IsDisplayMediaInfoActive)
                params1.Add("isDisplayMediaInfoActive", videoSettings.IsDisplayMediaInfoActive.ToString());

            if (videoSettings.FpsMultipicture != oldSettings.FpsMultipicture)
                params1.Add("fpsMultipicture", videoSettings.FpsMultipicture.ToString());

            if (videoSettings.LastSelectedStreamType != oldSettings.LastSelectedStreamType)
                params1.Add("lastSelectedStreamType", videoSettings.LastSelectedStreamType.ToString());

            if (videoSettings.FpsFullscreen != oldSettings.FpsFullscreen)
                params1.Add("fpsFullscreen", videoSettings.FpsFullscreen.ToString());

            if (videoSettings.Transcoding != oldSettings.Transcoding)
                params1.Add("transcoding", videoSettings.Transcoding.ToString());

			if (videoSettings.VideoProportions != oldSettings.VideoProportions)
				params1.Add("videoProportions", videoSettings.VideoProportions.ToString());

            if (params1.Any())
                ReportEvent("Изменил настройки", params1);
        }
	}
}
