/*
 * A mail view that takes a rating and feedback text and raises FeedbackSent, and a review alert
 * view.
 */
using System;

namespace Core.Helpers.RatingReview {
  public interface IRatingReviewMailView {
    event Action FeedbackSent;
    void Show(int rating, string feedback);
  }

  public interface IReviewAlertView {
    void Show();
  }
}
