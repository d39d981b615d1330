/*
 * Persists the feedback-request dialog's state in the app's default shared preferences: the app
 * start count, the opt-out flag, whether the last dialog was hidden, the app version that last got
 * feedback, and the time of the last feedback. Each getter reads afresh and returns its default
 * (0, false or an empty string) when the key is missing or the read throws. Each setter writes one
 * key and commits synchronously.
 */
using System;
using Android.Content;
using Android.Support.V7.Preferences;
using Core.Helpers.RatingReview;

namespace Brirarel.Util.RatingReview
{
    class FeedbackDialogPropertiesProvider : IFeedbackDialogPropertiesProvider
    {
	    private readonly Context _currentContext;

	    public FeedbackDialogPropertiesProvider(Context context)
	    {
			_currentContext = context;
		}

	    /// <summary>
	    /// These key strings are what is stored on the device, so renaming one loses previously
	    /// saved values.
	    /// </summary>
	    private const string CountOfAppStart = "count_of_app_start";
        public int GetCountOfAppStart()
        {
			return GetIntValue(CountOfAppStart, 0);
        }

		private const string DontRequestFeedback = "dont_request_feedback";
        public bool GetDontRequestFeedback()
        {
			return GetBoolValue(DontRequestFeedback, false);
        }

		private const string IsLastFeedbackDialogHidden = "is_last_feedback_dialog_hidden";
        public bool GetIsLastFeedbackDialogHidden()
        {
			return GetBoolValue(IsLastFeedbackDialogHidden, false);
		}

		private const string LastVersionWithFeedback = "last_version_with_feedback";
        public string GetLastVersionWithFeedback()
        {
			return GetStringValue(LastVersionWithFeedback, string.Empty);
        }

		private const string TimeStampOfLastFeedback = "time_stamp_of_last_feedback";
        public string GetTimeStampOfLastFeedback()
        {
			// Returns the Ticks count as decimal text, as SetTimeStampOfLastFeedback wrote it, or
			// an empty string if nothing has been saved yet.
			return GetStringValue(TimeStampOfLastFeedback, string.Empty);
        }

        public void SetCountOfAppStart(int countOfAppStart)
        {
			var editor = PreferenceManager.GetDefaultSharedPreferences(_currentContext).Edit();
	        editor.PutInt(CountOfAppStart, countOfAppStart);
	        // Commit writes to disk before returning. Its success result is ignored.
	        editor.Commit();
        }

        public void SetDontRequestFeedback(bool dontRequestFeedback)
        {
			var editor = PreferenceManager.GetDefaultSharedPreferences(_currentContext).Edit();
			editor.PutBoolean(DontRequestFeedback, dontRequestFeedback);
			editor.Commit();
        }

        public void SetIsLastFeedbackDialogHidden(bool isLastFeedbackDialogHidden)
        {
			var editor = PreferenceManager.GetDefaultSharedPreferences(_currentContext).Edit();
			editor.PutBoolean(IsLastFeedbackDialogHidden, isLastFeedbackDialogHidden);
			editor.Commit();
        }

        public void SetLastVersionWithFeedback(string lastVersionWithFeedback)
        {
			var editor = PreferenceManager.GetDefaultSharedPreferences(_currentContext).Edit();
			editor.PutString(LastVersionWithFeedback, lastVersionWithFeedback);
			editor.Commit();
        }

        public void SetTimeStampOfLastFeedback(DateTime timeStampOfLastFeedback)
        {
			var editor = PreferenceManager.GetDefaultSharedPreferences(_currentContext).Edit();
	        // Only Ticks are stored, so the DateTimeKind of the value is not kept.
	        var ticks = timeStampOfLastFeedback.Ticks.ToString();
	        editor.PutString(TimeStampOfLastFeedback, ticks);
	        editor.Commit();
        }

		private bool GetBoolValue (string prefName, bool defaultValue)
		{
			try {
				return PreferenceManager.GetDefaultSharedPreferences (_currentContext).GetBoolean (prefName, defaultValue);
			} catch (Exception) {
				return defaultValue;
			}
		}

		private int GetIntValue (string prefName, int defaultValue)
		{
			try {
				return PreferenceManager.GetDefaultSharedPreferences (_currentContext).GetInt (prefName, defaultValue);
			} catch (Exception) {
				return defaultValue;
			}
		}

		private string GetStringValue (string prefName, string defaultValue)
		{
			try {
				return PreferenceManager.GetDefaultSharedPreferences (_currentContext).GetString (prefName, defaultValue);
			} catch (Exception) {
				return defaultValue;
			}
		}
	}
}
