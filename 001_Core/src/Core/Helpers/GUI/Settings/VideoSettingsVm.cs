using System;
using System.Collections.Generic;
using System.Windows.Input;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Prism.Navigation;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Settings
{
    /// <summary>
    /// This view model loads the video settings on Initialize and saves them when the user navigates
    /// away; the last selected stream type is not shown here and keeps its stored value.
    /// </summary>
    public class VideoSettingsVm : BaseViewModel, INavigationAware, IInitialize
    {
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly ICustomDialogService _customDialogService;
        private readonly ILogger _logger;

        public VideoSettingsVm(
            IAppSettingsManager appSettingsManager,
            ICustomDialogService customDialogService,
            ILogger logger)
        {
            _appSettingsManager = appSettingsManager;
            _customDialogService = customDialogService;
            _logger = logger;

            ResetSettingsCommand = new Command(ResetSettings);
            SelectVideoProportionsCommand = new Command(SelectVideoProportions);
        }

        public int FpsFullscreen
        {
            get => NotifyPropertyGet(() => FpsFullscreen);
            set => NotifyPropertySet(() => FpsFullscreen, value);
        }

        public int FpsMultipicture
        {
            get => NotifyPropertyGet(() => FpsMultipicture);
            set => NotifyPropertySet(() => FpsMultipicture, value);
        }

        public bool IsDisplayMediaInfoActive
        {
            get => NotifyPropertyGet(() => IsDisplayMediaInfoActive);
            set => NotifyPropertySet(() => IsDisplayMediaInfoActive, value);
        }

        /// <summary>
        /// Kept as VideoSettings.Transcoding: when on, video always comes transcoded to MJPEG.
        /// </summary>
        public bool IsTranscodingSwitchedOn
        {
            get => NotifyPropertyGet(() => IsTranscodingSwitchedOn);
            set => NotifyPropertySet(() => IsTranscodingSwitchedOn, value);
        }

        public ProportionMode SelectedVideoProportions
        {
            get => NotifyPropertyGet(() => SelectedVideoProportions);
            set => NotifyPropertySet(() => SelectedVideoProportions, value);
        }

        public ICommand ResetSettingsCommand { get; }
        public ICommand SelectVideoProportionsCommand { get; }

        public void Initialize(INavigationParameters parameters)
        {
            LoadSettings();
        }

        /// <summary>
        /// Saves only when a value differs from the stored one, so a visit without changes raises
        /// no VideoSettingsChanged. A failed save is logged and navigation still goes ahead.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                var settings = _appSettingsManager.GetVideoSettings();
                if (settings.FpsFullscreen == FpsFullscreen
                    && settings.FpsMultipicture == FpsMultipicture
                    && settings.IsDisplayMediaInfoActive == IsDisplayMediaInfoActive
                    && settings.Transcoding == IsTranscodingSwitchedOn
                    && settings.VideoProportions == SelectedVideoProportions)
                {
                    return;
                }

                settings.FpsFullscreen = FpsFullscreen;
                settings.FpsMultipicture = FpsMultipicture;
                settings.IsDisplayMediaInfoActive = IsDisplayMediaInfoActive;
                settings.Transcoding = IsTranscodingSwitchedOn;
                settings.VideoProportions = SelectedVideoProportions;
                _appSettingsManager.SaveVideoSettings(settings);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "0B7C5C52-3E0D-4C61-9F44-6A2D1E0C8F17", "Error while trying to save video settings");
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        #region Private Methods

        private void LoadSettings()
        {
            var settings = _appSettingsManager.GetVideoSettings();
            FpsFullscreen = settings.FpsFullscreen;
            FpsMultipicture = settings.FpsMultipicture;
            IsDisplayMediaInfoActive = settings.IsDisplayMediaInfoActive;
            IsTranscodingSwitchedOn = settings.Transcoding;
            SelectedVideoProportions = settings.VideoProportions;
        }

        /// <summary>
        /// The defaults are written at once after a confirmation and shown again; the reset writes
        /// them without VideoSettingsChanged, so they are saved again to raise it.
        /// </summary>
        private async void ResetSettings()
        {
            try
            {
                if (!await _customDialogService.ShowConfirmAsync(LocalizationResource.AreYouSure))
                {
                    return;
                }

                _appSettingsManager.ResetVideoSettings();
                _appSettingsManager.SaveVideoSettings(_appSettingsManager.GetVideoSettings());
                LoadSettings();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "5E1A7F0C-2B8D-4E93-A6C4-93D0B7E2F1A8", "Error while resetting video settings");
            }
        }

        /// <summary>
        /// This is async void and runs from a Command, so every exception is caught here. Closing
        /// the dialog without a choice keeps the current proportions.
        /// </summary>
        private async void SelectVideoProportions()
        {
            try
            {
                var items = new List<RadioButtonItem>();
                foreach (ProportionMode mode in new SortedSet<ProportionMode>((ProportionMode[])Enum.GetValues(typeof(ProportionMode))))
                {
                    items.Add(new ProportionsRadioButtonItem
                    {
                        Proportions = mode,
                        Text = mode.GetLocalizedDescription(),
                        IsSelected = SelectedVideoProportions == mode
                    });
                }

                var item = await _customDialogService.ShowRadioButtonsDialogAsync(items) as ProportionsRadioButtonItem;
                if (item == null)
                {
                    return;
                }

                SelectedVideoProportions = item.Proportions;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "A3C2D8B1-7E54-4F0A-B9E6-1C8F2D4A6B30", "Error while selecting video proportions");
            }
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Lets the item picked in the dialog be mapped back to its proportion mode.
        /// </summary>
        private class ProportionsRadioButtonItem : RadioButtonItem
        {
            public ProportionMode Proportions { get; set; }
        }

        #endregion
    }
}
