/*
 * Sends a user's rating and optional feedback text by email. Show builds the message from the
 * localized rating label, the rating and the feedback. It then starts a mail app through an
 * EmailIntent with no attachment. If starting fails, it logs the error and shows a non-cancelable
 * error dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Android.Widget;
using Core.Helpers.RatingReview;
using Java.IO;
using Core.Helpers.SharedLogic;
using Brirarel.UIControls.Dialogs;
using Xamarin.Forms.Platform.Android;
using Core.Helpers.Localization;
using Manager;

namespace Brirarel.Util.RatingReview
{
    class RatingReviewMailView : IRatingReviewMailView
    {
	    private bool _isFeedbackEmpty;
	    private readonly Activity _parentActivity;

        public RatingReviewMailView(Activity parentActivity)
	    {
			_parentActivity = parentActivity;
	    }

        public event Action FeedbackSent;

        public void Show(int rating, string feedback)
        {
            // A rating of 4 with feedback "Nice" gives "<Rating label> 4. Nice". Empty feedback
            // leaves just "<Rating label> 4.".
            var message = $"{LocalizationResource.Rating} {rating}.";

            _isFeedbackEmpty = string.IsNullOrEmpty(feedback);
            if (!_isFeedbackEmpty)
            {
                message = $@"{message} {feedback}";
            }

	        var intent = new EmailIntent(Rebranding.UxEmail, LocalizationResource.Review, message, false, string.Empty);

	        try
	        {
		        // The result returns to the parent activity under RequestCode.EmailSender.
		        _parentActivity.StartActivityForResult(intent, (int) RequestCode.EmailSender);
			}
			catch (Exception ex)
	        {
				AndroidApplicationManager.Log.LogError(ex, "45e15dcd-b8c6-407c-a994-00e194cd797a", "Ошибка отправки отзыва на почту");
		        ShowMailConnectionError();
	        }
	        finally
	        {
		        // The intent is disposed on both paths, after StartActivityForResult has handed it
		        // to the system.
		        intent.Dispose();
	        }
        }

	    private void ShowMailConnectionError()
	    {
		    var dialog = McErrorDialog.NewInstance(LocalizationResource.MailServiceConnectionError);
		    dialog.Cancelable = false;
		    dialog.Show(((Context) _parentActivity).GetFragmentManager(), "tag");
	    }
	}
}
