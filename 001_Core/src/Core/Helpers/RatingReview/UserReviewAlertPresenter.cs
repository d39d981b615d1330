/*
 * Presenter for a dialog the user opens. IsFeedbackNeeded always returns true, so the base class
 * shows the view on every call, and construction itself reports an opening event. A dismissal only
 * refreshes the stored timestamp. A submit first copies the stored don't-request flag, so the base
 * writes it back unchanged unless a good rating sets it.
 */
using Core.Helpers.Logging;
using Core.Helpers.YandexMetrica;

namespace Core.Helpers.RatingReview
{
    public class UserReviewAlertPresenter : ReviewAlertPresenter
    {
        public UserReviewAlertPresenter(IFeedbackDialogPropertiesProvider feedbackDialogPropertiesProvider, string appVersion,
            IRatingReviewInteractor ratingReviewInteractor, ILogger logger, YandexMetricaReporter metricaReporter)
            : base(feedbackDialogPropertiesProvider, appVersion, ratingReviewInteractor, logger, metricaReporter)
        {
            MetricaReporter.ReportEvent("Открыл окошко отзывов");
        }

        public override void UserHideAppRateDialog()
        {
            MetricaReporter.ReportEvent("Воздержался от оценивания приложения");
            UpdateTimeStampOfLastFeedback();
            RaiseReviewFinished();
        }

        public override void UserRateApp(string feedback)
        {
            // This overwrites any UserChangeNeverAskAgainValue choice made on this instance.
            _dontShowFeedbackDialog = _feedbackDialogPropertiesProvider.GetDontRequestFeedback();
            base.UserRateApp(feedback);
        }

        protected override bool IsFeedbackNeeded()
        {
            return true;
        }
    }
}
