/*
 * Backs the application settings page. Initialize copies the stored AppSettings into bindable
 * properties, the page edits them, and OnNavigatedFrom writes them back through the settings
 * manager. Choosing a language and clearing the cache run as commands that show a dialog first.
 * The wake-lock property also sets the device screen state directly. Clearing the cache broadcasts
 * an event through the event aggregator and then refreshes the displayed size. Errors while saving
 * or running the commands are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Core.Helpers.Cache;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Prism.Events;
using Prism.Navigation;
using static SharedLogic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Settings
{
    public class ApplicationSettingsVm : BaseViewModel, INavigationAware, IInitialize
    {
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly ICustomDialogService _customDialogService;
        private readonly ILogger _logger;
        private readonly ICacheStorage _cacheStorage;
        private readonly IEventAggregator _eventAggregator;

        public ApplicationSettingsVm(
            IAppSettingsManager appSettingsManager,
            ICustomDialogService customDialogService,
            ILogger logger,
            ICacheStorage cacheStorage,
            IEventAggregator eventAggregator)
        {
            _appSettingsManager = appSettingsManager;
            _customDialogService = customDialogService;
            _logger = logger;
            _cacheStorage = cacheStorage;
            _eventAggregator = eventAggregator;

            // The cache size is read once here and again only after a cache clear, so it can fall
            // behind if the cache grows while the page is open.
            ApplicationCacheSize = _cacheStorage.GetCamerasCacheSizeInMb();
            SelectLanguageCommand = new Command(SelectLanguageAsync);
            ClearCacheCommand = new Command(ClearCache);
        }

        public bool AreLanguageSettingsAvailable => SharedLogic.Rebranding.AreLanguageSettingsAvailable;
        public string Version => AppInfo.VersionString;

        public bool IsHideBarActive
        {
            get => NotifyPropertyGet(() => IsHideBarActive);
            set => NotifyPropertySet(() => IsHideBarActive, value);
        }

        public bool IsWakeLockActive
        {
            get => NotifyPropertyGet(() => IsWakeLockActive);
            set
            {
                // The equality check stops DeviceDisplay.KeepScreenOn from being set again when
                // the value has not changed. When Initialize loads true from the stored settings,
                // this setter is what applies KeepScreenOn = true.
                if (value == IsWakeLockActive)
                {
                    return;
                }

                NotifyPropertySet(() => IsWakeLockActive, value);
                DeviceDisplay.KeepScreenOn = value;
            }
        }

        public bool IsVideoBufferingEnabled
        {
            get => NotifyPropertyGet(() => IsVideoBufferingEnabled);
            set => NotifyPropertySet(() => IsVideoBufferingEnabled, value);
        }

        public Language SelectedLanguage
        {
            get => NotifyPropertyGet(() => SelectedLanguage);
            set => NotifyPropertySet(() => SelectedLanguage, value);
        }

        public string ApplicationCacheSize
        {
            get => NotifyPropertyGet(() => ApplicationCacheSize);
            set => NotifyPropertySet(() => ApplicationCacheSize, value);
        }

        public ICommand SelectLanguageCommand { get; }
        public ICommand ClearCacheCommand { get; }

        /// <summary>
        /// Sets each property from the stored settings, which for the wake lock also applies it to
        /// the device, then reports an analytics event for the page being opened.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            var settings = _appSettingsManager.GetSettings();
            IsHideBarActive = settings.HideBar;
            IsWakeLockActive = settings.WakeLock;
            IsVideoBufferingEnabled = settings.IsVideoBufferingEnabled;
            SelectedLanguage = settings.Language;

            YandexMetricaReporter.ReportEvent("Открыл настройку приложения");
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Errors while saving are logged and swallowed, so leaving the page never throws, but
            // the changes made on it are then not persisted.
            try
            {
                var settings = GetSettings();
                _appSettingsManager.SaveSettings(settings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "B6990D8A-C516-4EA6-B8AB-C5538687B717", "Error while trying to save settings");
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        #region Private Methods
        /// <summary>
        /// Because this is async void, an exception not caught here would escape to the UI context,
        /// so the whole body sits inside try/catch.
        /// </summary>
        private async void SelectLanguageAsync(object obj)
        {
            try
            {
                var items = new List<RadioButtonItem>
                {
                    new LanguageRadioButtonItem
                    {
                        Language = Language.Ru,
                        Text = EnumExtension.GetLocalizedDescription(Language.Ru),
                        IsSelected = SelectedLanguage == Language.Ru
                    },
                    new LanguageRadioButtonItem
                    {
                        Language = Language.En,
                        Text = EnumExtension.GetLocalizedDescription(Language.En),
                        IsSelected = SelectedLanguage == Language.En
                    }
                };

                // The as cast gives null both when the dialog returns nothing and when it returns
                // an item of another type. In either case the language stays unchanged.
                var item = await _customDialogService.ShowRadioButtonsDialogAsync(items) as LanguageRadioButtonItem;
                if (item == null)
                {
                    return;
                }

                // The new language is applied to LocalizationManager at once, but it is persisted
                // only when OnNavigatedFrom saves the settings.
                SelectedLanguage = item.Language;
                LocalizationManager.Instance.SetLanguage(SelectedLanguage);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "73086C46-CCCC-4E56-8E1C-A8131EC3B56D", "Error while trying to set language");
            }
        }

        private async void ClearCache()
        {
            try
            {
                // Nothing is cleared unless the user confirms the dialog.
                if (!await _customDialogService.ShowConfirmAsync(LocalizationResource.AreYouSure))
                {
                    return;
                }

                _cacheStorage.ClearCamerasCache();
                // Publishing ClearCacheNeededEvent lets subscribers elsewhere react to the clear.
                // The size is read again afterwards so the page shows the new value.
                _eventAggregator.GetEvent<ClearCacheNeededEvent>().Publish();
                ApplicationCacheSize = _cacheStorage.GetCamerasCacheSizeInMb();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "6AAA5F64-965E-4126-A9CE-45D2087717FD", "Error while clearing cache");
            }
        }

        /// <summary>
        /// Starts from the stored settings and overwrites only the four fields this page edits, so
        /// every other AppSettings field keeps its saved value.
        /// </summary>
        private AppSettings GetSettings()
        {
            var settings = _appSettingsManager.GetSettings();
            settings.HideBar = IsHideBarActive;
            settings.WakeLock = IsWakeLockActive;
            settings.Language = SelectedLanguage;
            settings.IsVideoBufferingEnabled = IsVideoBufferingEnabled;
            return settings;
        }
        #endregion

        #region Nested Classes
        /// <summary>
        /// Holds the Language next to the radio item so the entry returned by the dialog can be
        /// mapped back to a Language value.
        /// </summary>
        private class LanguageRadioButtonItem : RadioButtonItem
        {
            public Language Language { get; set; }
        }

        #endregion
    }
}
