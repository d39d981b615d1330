/*
 * Creates a rating mail view or returns the default, and shows the rating prompt when needed.
 */
namespace Core.Helpers.RatingReview {
  public interface IRatingReviewInteractor {
    IRatingReviewMailView CreateRatingReviewMailViewOrDefault();
    void ShowRatingReviewControllerIfNeeded(bool isAutoFeedback);
  }
}
