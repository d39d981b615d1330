namespace Brirarel.Util
{
	/// <summary>
	/// Request codes of the activities the rating review starts for a result.
	/// </summary>
	public enum RequestCode
	{
		/// <summary>
		/// The e-mail with a low rating and its review; MainActivity thanks the user when it returns.
		/// </summary>
		EmailSender = ActivityResultCode.RatingEmailRequestCode
	}
}
