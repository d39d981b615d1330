/*
 * View model for an analytics agreement page that records the user's choice and then leaves the
 * page. The accept and deny commands store the choice in app settings and in
 * YandexMetricaReporter.IsEnabled, and then close the page. Initialize must run before either
 * command, because it reads whether the page was opened from settings: in that case closing goes
 * back, otherwise it navigates to OnboardingPage. Save errors are logged inside
 * SaveAgreementSettings so navigation still happens, while navigation errors are logged by the
 * command handlers. Two further commands open the privacy policy URI and set IsAdvantageAgreement.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.Helpers.Logging;
using Core.Helpers.Settings;
using Prism.Navigation;
using static SharedLogic;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Agreement
{
    public class MetricaAgreementVm : BaseViewModel, IInitialize
    {
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Navigation parameter key whose boolean value decides whether closing the page goes back
        /// or moves on to onboarding.
        /// </summary>
        public const string IsNavigatedFromSettingsParamName = "IsNavigatedFromSettings";
        /// <summary>
        /// Set by Initialize and read by CloseAgreement, so Initialize must run before a command
        /// fires.
        /// </summary>
        private bool _isNavigatedFromSettings;

        public MetricaAgreementVm(INavigationService navigationService, IAppSettingsManager appSettingsManager, ILogger logger)
        {
            _navigationService = navigationService;
            _appSettingsManager = appSettingsManager;
            _logger = logger;
            AcceptCommand = new Command(AcceptAgreement);
            DenyCommand = new Command(DenyAgreement);
            OpenAdvantageAgreementCommand = new Command(OpenAdvantageAgreement);
            OpenPrivacyReferenceCommand = new Command(OpenPrivacyReference);
        }

        public ICommand AcceptCommand { get; }
        public ICommand DenyCommand { get; }
        public ICommand OpenAdvantageAgreementCommand { get; }
        public ICommand OpenPrivacyReferenceCommand { get; }


        public bool IsAdvantageAgreement
        {
            get { return NotifyPropertyGet(() => IsAdvantageAgreement); }
            set { NotifyPropertySet(() => IsAdvantageAgreement, value); }
        }

        public void Initialize(INavigationParameters parameters)
        {
            _isNavigatedFromSettings = parameters.GetValue<bool>(IsNavigatedFromSettingsParamName);
        }

        private void OpenPrivacyReference()
        {
            // Opens the privacy policy address with the device's system handler instead of
            // navigating inside the app.
            Device.OpenUri(new Uri(SharedLogic.Rebranding.PrivacyPolicyPage));
        }

        private void OpenAdvantageAgreement()
        {
            // Only sets the bindable flag; showing any content is left to whatever binds to it.
            IsAdvantageAgreement = true;
        }

        /// <summary>
        /// async void because it runs as a command callback, so exceptions are caught and logged
        /// here rather than propagated to the caller.
        /// </summary>
        private async void DenyAgreement()
        {
            try
            {
                SaveAgreementSettings(false);
                await CloseAgreement();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "BB7B2D72-1FB5-4A52-9B9B-A3F3AFC6C6B2", "Couldn't close agreement page after denying agreement", true);
            }
        }

        private async void AcceptAgreement()
        {
            try
            {
                SaveAgreementSettings(true);
                await CloseAgreement();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "B1351720-EA18-4ECA-BF79-70BF50233959", "Couldn't close agreement page after accepting agreement", true);
            }
        }

        private async Task CloseAgreement()
        {
            // Pages opened from settings return to the previous page, while any other entry
            // continues to onboarding.
            if (_isNavigatedFromSettings)
            {
                await _navigationService.GoBackAsync();
            }
            else
            {
                await NavigateToOnboardingPageAsync();
            }
        }

        private async Task NavigateToOnboardingPageAsync()
        {
            await _navigationService.NavigateAsync("OnboardingPage");
        }

        private void SaveAgreementSettings(bool isAgreementAccepted)
        {
            try
            {
                var appSettings = _appSettingsManager.GetSettings();
                // Skips the write when the stored value already matches, which also leaves the
                // reporter flag untouched.
                if (appSettings.IsYandexMetricaEnabled == isAgreementAccepted)
                {
                    return;
                }

                appSettings.IsYandexMetricaEnabled = isAgreementAccepted;
                _appSettingsManager.SaveSettings(appSettings);
                // Applies the choice to the reporter immediately after persisting it, so it takes
                // effect without a restart.
                YandexMetricaReporter.IsEnabled = isAgreementAccepted;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "52A1C2BD-7EE3-4B3C-9F03-D3D7BC27C3C3", $"Couldn't save agreement settings, agreement accepted: {isAgreementAccepted}", true);
            }
        }
    }
}
