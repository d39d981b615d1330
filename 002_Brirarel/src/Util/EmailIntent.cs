using Android.Content;
using Android.Net;
using Android.Support.V4.Content;

namespace Brirarel.Util
{
    public sealed class EmailIntent : Intent
    {
	    public EmailIntent(string recipient, string subject, string message, bool shouldAttachLogs, string logsFullFileName)
		    : base(Intent.ActionSendto)
	    {
		    // The subject and body are escaped, so a '&' or '#' in the text cannot split or
		    // cut the mailto query.
		    var mailSubject = $"?subject={Uri.Encode(subject)}";
		    var mailMessage = $"&body={Uri.Encode(message)}";

			var uri = Uri.Parse($"mailto:{recipient}{mailSubject}{mailMessage}");
		    SetData(uri);

		    if (!shouldAttachLogs)
			    return;

		    var file = new Java.IO.File(logsFullFileName);
		    // The log file is shared through the app's file provider, and only the mail app that
		    // takes this intent is granted to read it.
		    var context = Android.App.Application.Context;
		    var androidUri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);
		    AddFlags(ActivityFlags.GrantReadUriPermission);

		    PutExtra(Intent.ExtraStream, androidUri);
		}
	}
}
