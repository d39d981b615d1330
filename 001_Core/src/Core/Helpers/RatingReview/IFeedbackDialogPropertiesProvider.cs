/*
 * Reads and writes the state behind feedback prompts: the last version with feedback, the opt-out,
 * whether the last dialog was hidden, the last feedback time and the app start count. The
 * timestamp is set as a DateTime but read back as a string.
 */
using System;

namespace Core.Helpers.RatingReview {
  public interface IFeedbackDialogPropertiesProvider {
    void SetLastVersionWithFeedback(string lastVersionWithFeedback);
    void SetDontRequestFeedback(bool dontRequestFeedback);
    void SetIsLastFeedbackDialogHidden(bool isLastFeedbackDialogHidden);
    void SetTimeStampOfLastFeedback(DateTime timeStampOfLastFeedback);
    void SetCountOfAppStart(int countOfAppStart);
    string GetLastVersionWithFeedback();
    bool GetDontRequestFeedback();
    bool GetIsLastFeedbackDialogHidden();
    string GetTimeStampOfLastFeedback();
    int GetCountOfAppStart();
  }
}
