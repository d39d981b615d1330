/*
 * Decides whether the rating dialog opens on its own, using feedback state kept in the properties
 * provider, and records the outcome when the user dismisses it. IsFeedbackNeeded is called from
 * the base class's ShowReviewAlertControllerIfNeeded. With no stored last version it writes
 * default flags and declines; a stored don't-request flag also declines. Otherwise
 * NeedToShowRatingReviewAfterLastFeedback compares months since the last feedback, the stored
 * version and the app-start count against the constants. Dismissal stores the flags with the
 * hidden marker set, so the next check applies the shorter one-month wait.
 */
using Core.Helpers.Logging;
using Core.Helpers.YandexMetrica;

using System;
using System.Collections.Generic;

namespace Core.Helpers.RatingReview
{
    public class AutomaticReviewAlertPresenter : ReviewAlertPresenter
    {
        private const int MinimumCountOfMonthAfterLastFeedbackForNextFeedback = 3;
        private const int MinimumCountOfMonthAfterCancelLastFeedbackForNextFeedback = 1;
        private const int MinimumCountOfAppStartAfterAppUpdateForNextFeedback = 5;

        public AutomaticReviewAlertPresenter(IFeedbackDialogPropertiesProvider feedbackDialogPropertiesProvider, string appVersion, IRatingReviewInteractor ratingReviewInteractor, ILogger logger, YandexMetricaReporter metricaReporter)
            : base(feedbackDialogPropertiesProvider, appVersion, ratingReviewInteractor, logger, metricaReporter)
        {
        }

        public override void UserHideAppRateDialog()
        {
            var parameters = new Dictionary<string, string>
            {
                { "Never ask again", _dontShowFeedbackDialog.ToString() },
            };
            MetricaReporter.ReportEvent("Воздержался от оценивания приложения", parameters);
            // Passing true as hidden means a good rating does not set the don't-request flag; only
            // the never-ask-again choice can.
            UpdateFlags(_dontShowFeedbackDialog, IsGoodRating, true);
            RaiseReviewFinished();
        }

        protected override bool IsFeedbackNeeded()
        {
            try
            {
                var lastVersionWithFeedback = _feedbackDialogPropertiesProvider.GetLastVersionWithFeedback();
                if (lastVersionWithFeedback == null)
                {
                    // On the first check, version "0" is stored so later checks pass the null
                    // test. The timestamp is not written here, so the time rule is met, because a
                    // missing timestamp counts as three months. "0" differs from the current
                    // version, so only the start count decides.
                    SetDefaultFlags();
                    return false;
                }

                if (_feedbackDialogPropertiesProvider.GetDontRequestFeedback())
                {
                    return false;
                }

                return NeedToShowRatingReviewAfterLastFeedback();
            }
            catch (Exception exception)
            {
                // Any failure reading the provider is logged and the dialog is not shown.
                _logger.LogError(exception, "270dee33-e67b-4522-b58d-d3u46bc70f71", "Ошибка получения параметров отображения окна оценки приложения");
                return false;
            }
        }

        private bool NeedToShowRatingReviewAfterLastFeedback()
        {
            var isLastFeedbackDialogHidden = _feedbackDialogPropertiesProvider.GetIsLastFeedbackDialogHidden();
            var monthsAfterLastFeedback = GetCountOfMonthsSinceLastFeedback();

            if (isLastFeedbackDialogHidden)
            {
                // After a dismissal only one month is required; the version and start-count rules
                // are skipped.
                return monthsAfterLastFeedback >= MinimumCountOfMonthAfterCancelLastFeedbackForNextFeedback;
            }

            var lastVersionWithFeedback = _feedbackDialogPropertiesProvider.GetLastVersionWithFeedback();
            // True when the current version equals the stored one, meaning no update since the
            // last feedback, which blocks the dialog.
            var haveAnyAppUpdateAfterLastFeedback = _appVersion == lastVersionWithFeedback;
            if (monthsAfterLastFeedback < MinimumCountOfMonthAfterLastFeedbackForNextFeedback || haveAnyAppUpdateAfterLastFeedback)
            {
                // The stored start count is zeroed on each check that fails either the three-month
                // wait or the version change.
                _feedbackDialogPropertiesProvider.SetCountOfAppStart(0);
                return false;
            }

            return _feedbackDialogPropertiesProvider.GetCountOfAppStart() >= MinimumCountOfAppStartAfterAppUpdateForNextFeedback;
        }

        private double GetCountOfMonthsSinceLastFeedback()
        {
            var timeStampOfLastFeedback = _feedbackDialogPropertiesProvider.GetTimeStampOfLastFeedback();
            // A missing timestamp returns the three-month threshold itself, so both the
            // three-month and one-month rules pass.
            if (string.IsNullOrEmpty(timeStampOfLastFeedback))
            {
                return MinimumCountOfMonthAfterLastFeedbackForNextFeedback;
            }

            try
            {
                // The stored string is parsed as a tick count and subtracted from current UTC
                // ticks. Months are days divided by 30: for example, 90 days gives 3.0, which
                // meets the three-month rule.
                var lastDataFeedbackInLongInt = Convert.ToInt64(timeStampOfLastFeedback);
                var countOfTicksAfterLastFeedback = DateTime.UtcNow.Ticks - lastDataFeedbackInLongInt;
                var countOfDaysAfterLastFeedback = new TimeSpan(countOfTicksAfterLastFeedback);
                return countOfDaysAfterLastFeedback.TotalDays / 30;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "271dde33-e67b-4522-b58d-d3u46bc70f71", "Ошибка получения даты последней оценки приложения");
                // An unparseable timestamp counts as zero months, which fails both the one-month
                // and three-month rules.
                return 0;
            }
        }

        private void SetDefaultFlags()
        {
            _feedbackDialogPropertiesProvider.SetDontRequestFeedback(false);
            _feedbackDialogPropertiesProvider.SetIsLastFeedbackDialogHidden(false);
            _feedbackDialogPropertiesProvider.SetLastVersionWithFeedback("0");
        }
    }
}
