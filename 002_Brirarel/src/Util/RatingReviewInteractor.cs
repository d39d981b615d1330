using System;
using Android.App;
using Android.Content;
using Brirarel.UIControls.Dialogs;
using Brirarel.Util.RatingReview;
using Core.Helpers.RatingReview;
using Core.Helpers.YandexMetrica;
using Manager;
using Xamarin.Essentials;
using Uri = Android.Net.Uri;

namespace Brirarel.Util
{
	/// <summary>
	/// Shows the rating dialog over MainActivity: always when the user asks for it, and on its own
	/// only when the automatic rules allow it (time since the last prompt, a new version, enough
	/// starts). A good rating opens the app's page in the store; a low one may go by e-mail.
	/// </summary>
	public class RatingReviewInteractor : IRatingReviewInteractor
	{
		private const string StoreAppUri = "market://details?id=";
		private const string StoreWebUri = "https://play.google.com/store/apps/details?id=";

		private readonly MainActivity _activity;

		/// <summary>
		/// Kept while its dialog is open.
		/// </summary>
		private ReviewAlertPresenter _presenter;

		public RatingReviewInteractor(MainActivity activity)
		{
			_activity = activity;
		}

		/// <summary>
		/// Null when there is no activity to start the mail app from.
		/// </summary>
		public IRatingReviewMailView CreateRatingReviewMailViewOrDefault()
		{
			return _activity == null ? null : new RatingReviewMailView(_activity);
		}

		/// <summary>
		/// The automatic prompt (the default) offers "don't ask again" and shows only when its rules
		/// allow; the one the user asks for always shows.
		/// </summary>
		public void ShowRatingReviewControllerIfNeeded(bool isAutoFeedback = true)
		{
			// Without an activity there is no screen to show the dialog on.
			if (_activity == null)
			{
				return;
			}

			var propertiesProvider = new FeedbackDialogPropertiesProvider(_activity);
			var appVersion = AppInfo.VersionString;
			var logger = AndroidApplicationManager.Log;
			var metricaReporter = new YandexMetricaReporter();

			_presenter = isAutoFeedback
				? (ReviewAlertPresenter) new AutomaticReviewAlertPresenter(propertiesProvider, appVersion, this, logger, metricaReporter)
				: new UserReviewAlertPresenter(propertiesProvider, appVersion, this, logger, metricaReporter);
			_presenter.GoodRated += OpenAppPageInStore;

			_presenter.ShowReviewAlertControllerIfNeeded(new RatingReviewAlertView(isAutoFeedback, _presenter, _activity));
		}

		/// <summary>
		/// The store app's page of this app, or its web page when no store app is installed.
		/// </summary>
		private void OpenAppPageInStore()
		{
			try
			{
				try
				{
					_activity.StartActivity(new Intent(Intent.ActionView).SetData(Uri.Parse(StoreAppUri + _activity.PackageName)));
				}
				catch (ActivityNotFoundException)
				{
					_activity.StartActivity(new Intent(Intent.ActionView).SetData(Uri.Parse(StoreWebUri + _activity.PackageName)));
				}
			}
			catch (Exception ex)
			{
				AndroidApplicationManager.Log.LogError(ex, "b3f1c6d2-5e84-4a7f-9c21-7d0e8a4f6b53", "Ошибка открытия страницы приложения в магазине");
			}
		}
	}
}
