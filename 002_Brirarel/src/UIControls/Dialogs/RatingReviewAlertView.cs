using Android.App;
using Core.Helpers.RatingReview;
using Xamarin.Forms.Platform.Android;

namespace Brirarel.UIControls.Dialogs
{
    /// <summary>
    /// The rating dialog over the host activity, for the presenter: the automatic prompt's dialog
    /// also offers "don't ask again".
    /// </summary>
    internal class RatingReviewAlertView : IReviewAlertView
    {
        private readonly bool _isAutoFeedback;
        private readonly ReviewAlertPresenter _presenter;
        private readonly Activity _parentActivity;

        public RatingReviewAlertView(bool isAutoFeedback,
            ReviewAlertPresenter presenter,
            Activity parentActivity)
        {
            _isAutoFeedback = isAutoFeedback;
            _presenter = presenter;
            _parentActivity = parentActivity;
        }

        /// <summary>
        /// Shows the rating dialog, its answers going to the presenter. It closes only through
        /// Hide or Rate, so the presenter always hears how the review ended.
        /// </summary>
        public void Show()
        {
            var dialog = RatingReviewAlertDialogFragment.NewInstance(_isAutoFeedback);
            dialog.RatingChanged += _presenter.UserChangeRating;
            dialog.NeverAskAgainValueChanged += _presenter.UserChangeNeverAskAgainValue;
            dialog.RateOfAppCanceled += _presenter.UserHideAppRateDialog;
            dialog.AppRated += _presenter.UserRateApp;
            dialog.Cancelable = false;
            dialog.Show(_parentActivity.GetFragmentManager(), nameof(RatingReviewAlertDialogFragment));
        }
    }
}
