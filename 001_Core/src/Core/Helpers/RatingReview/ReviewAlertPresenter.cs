/*
 * Holds the shared flow of the app-rating dialog. ShowReviewAlertControllerIfNeeded asks the
 * subclass's IsFeedbackNeeded and, if it returns true, shows the view. The view then reports the
 * star rating, the never-ask-again choice and finally a submit or a dismissal. A submit stores the
 * flags, raises ReviewFinished and routes the result. A rating of four or more goes to Yandex
 * Metrica with GoodRated. A lower rating goes to Metrica with the feedback text when reporting is
 * enabled, otherwise to a mail view from the interactor.
 */
using System;
using System.Collections.Generic;

using Core.Helpers.Logging;
using Core.Helpers.YandexMetrica;

namespace Core.Helpers.RatingReview
{
    public abstract class ReviewAlertPresenter
    {
        /// <summary>
        /// Ratings of 4 and above count as good; since the rating starts at 0, a submit without any
        /// rating change is treated as bad.
        /// </summary>
        private const int MinimumGoodRating = 4;

        private readonly IRatingReviewInteractor _ratingReviewInteractor;

        /// <summary>
        /// Kept so the previous view's FeedbackSent handler can be detached before a new view is
        /// created.
        /// </summary>
        private IRatingReviewMailView _ratingReviewMailView;

        protected readonly string _appVersion;
        protected readonly IFeedbackDialogPropertiesProvider _feedbackDialogPropertiesProvider;
        protected readonly ILogger _logger;
        protected readonly YandexMetricaReporter MetricaReporter;

        /// <summary>
        /// These two fields are set by UserChangeRating and UserChangeNeverAskAgainValue before a
        /// submit and are never reset, so a later submit on the same instance reuses them.
        /// </summary>
        protected int _currentRating;
        protected bool _dontShowFeedbackDialog;

        public ReviewAlertPresenter(IFeedbackDialogPropertiesProvider feedbackDialogPropertiesProvider, string appVersion,
            IRatingReviewInteractor ratingReviewInteractor, ILogger logger, YandexMetricaReporter metricaReporter)
        {
            MetricaReporter = metricaReporter;
            _feedbackDialogPropertiesProvider = feedbackDialogPropertiesProvider;
            _appVersion = appVersion;
            _ratingReviewInteractor = ratingReviewInteractor;
            _logger = logger;
        }

        public event Action GoodRated;

        public event Action BadFeedbackReceived;

        public event Action ReviewFinished;

        public abstract void UserHideAppRateDialog();

        protected bool IsGoodRating => _currentRating >= MinimumGoodRating;

        protected abstract bool IsFeedbackNeeded();

        public void ShowReviewAlertControllerIfNeeded(IReviewAlertView reviewAlertView)
        {
            if (IsFeedbackNeeded())
            {
                MetricaReporter.ReportEvent("Приложение открыло пользователю окошко отзывов");
                reviewAlertView.Show();
            }
        }

        public virtual void UserRateApp(string feedback)
        {
            // Passing false as hidden means a good rating alone sets the don't-request flag. The
            // flags are written before ReviewFinished is raised.
            UpdateFlags(_dontShowFeedbackDialog, IsGoodRating, false);
            ReviewFinished?.Invoke();

            if (IsGoodRating)
            {
                SendGoodRatingToYandexMetrica();
            }
            else
            {
                // When Metrica reporting is disabled, low ratings go through the mail view
                // instead.
                if (MetricaReporter.IsEnabled)
                {
                    SendRatingAndFeedbackToYandexMetrica(feedback);
                }
                else
                {
                    SendRatingAndFeedbackToEmail(feedback);
                }
            }
        }

        public void UserChangeNeverAskAgainValue(bool value)
        {
            _dontShowFeedbackDialog = value;
        }

        public void UserChangeRating(int currentRating)
        {
            _currentRating = currentRating;
        }

        private void SendRatingAndFeedbackToYandexMetrica(string feedback)
        {
            var parameters = new Dictionary<string, string>();

            // YA не принимает пустые поля фидбэка =(
            if (!string.IsNullOrEmpty(feedback))
            {
                // The parameter is added only when the text is not null or empty; empty text
                // raises BadFeedbackReceived and is not sent.
                parameters.Add("Feedback", feedback);
            }
            else
            {
                BadFeedbackReceived?.Invoke();
            }

            // The rating event is reported even without feedback text, with an empty parameter
            // set; for example, rating 2 yields a name ending in 2.
            var eventName = string.Format("Пользователь поставил приложению оценку {0}", _currentRating);
            MetricaReporter.ReportEvent(eventName, parameters);
        }

        private void SendGoodRatingToYandexMetrica()
        {
            var eventName = string.Format("Пользователь поставил приложению оценку {0}", _currentRating);
            MetricaReporter.ReportEvent(eventName);
            GoodRated?.Invoke();
        }

        /// <summary>
        /// Only the timestamp is written, and the other stored flags stay as they were; failures
        /// are logged and swallowed.
        /// </summary>
        protected void UpdateTimeStampOfLastFeedback()
        {
            try
            {
                _feedbackDialogPropertiesProvider.SetTimeStampOfLastFeedback(DateTime.UtcNow);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "270dde33-e67b-4522-b58d-d3u46bc70f71", "Ошибка обновления параметров отображения окна оценки приложения");
            }
        }

        protected void RaiseReviewFinished()
        {
            ReviewFinished?.Invoke();
        }

        protected void UpdateFlags(bool dontShowFeedbackDialog, bool isGoodRating, bool isFeedbackDialogHidden)
        {
            // For example, rating 5 submitted (not hidden) gives true; rating 5 with a dismissal
            // gives false; rating 2 gives false.
            var dontAskForFeedbackBecauseOfGoodRating = !isFeedbackDialogHidden && isGoodRating;

            // Пользователь не поставил "не спрашивать снова"
            // Все что после - это просто переменная, в которую записывается true, если оценка была хорошей и окно не показывали.
            var dontAskForFeedbackAnyMore = dontShowFeedbackDialog || dontAskForFeedbackBecauseOfGoodRating;

            try
            {
                // If one write throws, the remaining writes in this block are skipped and the
                // error is only logged.
                _feedbackDialogPropertiesProvider.SetDontRequestFeedback(dontAskForFeedbackAnyMore);
                _feedbackDialogPropertiesProvider.SetLastVersionWithFeedback(_appVersion);
                _feedbackDialogPropertiesProvider.SetTimeStampOfLastFeedback(DateTime.UtcNow);
                _feedbackDialogPropertiesProvider.SetIsLastFeedbackDialogHidden(isFeedbackDialogHidden);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "270rde33-e67b-4522-b58d-d3u46bc70f71", "Ошибка обновления параметров отображения окна оценки приложения");
            }
        }

        private void SendRatingAndFeedbackToEmail(string feedback)
        {
            // Detaching first stops an earlier mail view from still raising BadFeedbackReceived
            // through this presenter.
            if (_ratingReviewMailView != null)
            {
                _ratingReviewMailView.FeedbackSent -= OnFeedbackInRatingReviewMailViewSent;
            }

            _ratingReviewMailView = _ratingReviewInteractor.CreateRatingReviewMailViewOrDefault();
            // When the interactor gives no view, nothing is shown and no event is raised.
            if (_ratingReviewMailView == null)
            {
                return;
            }

            _ratingReviewMailView.FeedbackSent += OnFeedbackInRatingReviewMailViewSent;
            _ratingReviewMailView.Show(_currentRating, feedback);
        }

        private void OnFeedbackInRatingReviewMailViewSent()
        {
            // On the email path, BadFeedbackReceived fires only once the mail view reports that it
            // sent the feedback.
            BadFeedbackReceived?.Invoke();
        }
    }
}
