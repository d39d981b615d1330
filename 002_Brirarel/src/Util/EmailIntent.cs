using Android.Content;
using Android.Net;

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
		    // The log file is made world-readable, so the mail app can open it through a file URI.
		    file.SetReadable(true, false);
		    var androidUri = Uri.FromFile(file);

		    PutExtra(Intent.ExtraStream, androidUri);
		}
	}
}
