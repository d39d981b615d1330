using Android.App;
using Core.Helpers.RatingReview;

namespace Brirarel.UIControls.Dialogs
{
    /// <summary>
    /// Holds the feedback mode, the presenter and the host activity. This class defines no other
    /// behaviour.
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
    }
}
