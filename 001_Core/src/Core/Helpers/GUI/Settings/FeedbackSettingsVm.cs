/*
 * View model for a feedback settings screen that exposes commands to email technical support, rate
 * the app and open the metrica agreement page, plus two bindable flags for the agreement state.
 * The accepted flag is copied from app settings when the view model is built and again on each
 * navigation to it, so a settings change made elsewhere shows when the page is shown again.
 * Command failures are logged, and email failures also raise an error dialog.
 */
using System;
using System.Windows.Input;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.YandexMetrica;
using Prism.Navigation;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Settings
{
	public class FeedbackSettingsVm : BaseViewModel, INavigationAware
	{
		private readonly IAppSettingsManager _appSettingsManager;
		private readonly ILogger _logger;
		private readonly INavigationService _navigationService;
		private readonly IFeedbackService _feedbackService;
		private readonly ICustomDialogService _dialogService;

		public bool IsMetricaAgreementAccepted
		{
			get => NotifyPropertyGet(() => IsMetricaAgreementAccepted);
			set => NotifyPropertySet(() => IsMetricaAgreementAccepted, value);
		}

		public bool IsMetricaAgreementVisible
		{
			get => NotifyPropertyGet(() => IsMetricaAgreementVisible);
			set => NotifyPropertySet(() => IsMetricaAgreementVisible, value);
		}

		public ICommand GiveFeedbackCommand { get; }

		public ICommand RateAppCommand { get; }

		public ICommand ShowMetricaAgreementCommand { get; }

		public FeedbackSettingsVm(IAppSettingsManager appSettingsManager,
						INavigationService navigationService,
						IFeedbackService feedbackService,
						ICustomDialogService dialogService,
						ILogger logger)
		{
			_appSettingsManager = appSettingsManager;
			_navigationService = navigationService;
			_feedbackService = feedbackService;
			_dialogService = dialogService;
			_logger = logger;

			GiveFeedbackCommand = new Command(GiveFeedback);
			RateAppCommand = new Command(RateApp);
			ShowMetricaAgreementCommand = new Command(ShowMetricaAgreementAsync);

			// Visibility is set only here, so it is not re-evaluated on later navigations, unlike
			// the accepted flag.
			UpdateAgreementStateFromSettings();
			IsMetricaAgreementVisible = YandexMetricaReporter.IsYandexMetricaAgreementEnabled();
		}

		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			SharedLogic.YandexMetricaReporter.ReportEvent("Открыл раздел обратной связи", null);

			// Settings are re-read because they may have changed while another page was shown.
			UpdateAgreementStateFromSettings();
		}

		private void UpdateAgreementStateFromSettings()
		{
			var settings = _appSettingsManager.GetSettings();

			IsMetricaAgreementAccepted = settings.IsYandexMetricaEnabled;
		}

		/// <summary>
		/// The method is async void because Command takes a plain delegate, so every exception is
		/// caught here and none escapes to the caller.
		/// </summary>
		private async void GiveFeedback()
		{
			try
			{
				await _feedbackService.SendEmailToTechnicalSupportAsync();
			}
			catch (SendingMailException e)
			{
				_logger.LogError(e, "C01D836F-A845-49B7-85B3-F87805017DDD",
					"mail service is not configured", false);
				await _dialogService.ShowMessageAsync(MessageDialogType.Error, e.Message);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "C01D836F-A845-49B7-85B3-F87805017FFD",
					"error while trying to sent email to tech support", false);
				await _dialogService.ShowMessageAsync(MessageDialogType.Error,
					LocalizationResource.MailServiceConnectionError);
			}
		}

		private void RateApp()
		{
			try
			{
				// Failures here are only logged, with no dialog.
				_feedbackService.RateApp();
			}
			catch (Exception e)
			{
				_logger.LogError(e, "0D2A0B41-2A89-4F0E-BE62-B55528D9BF3D",
					"error while trying to rate application via google play", false);
			}
		}

		private async void ShowMetricaAgreementAsync()
		{
			try
			{
				// The flag tells the agreement page it was opened from settings.
				var parameters = new NavigationParameters
				{
					{"IsNavigatedFromSettings", true}
				};
				await _navigationService.NavigateAsync("MetricaAgreementPage", parameters);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "5b122b62-9ef1-407d-8ace-aec9a83281a2", "Couldn't open metrica", true);
			}
		}
	}
}
