namespace Brirarel.Util
{
	/// <summary>
	/// Request codes of the activities MainActivity starts for a result. They differ from
	/// ActivityResultCode's, whose result MainActivity thanks the user for.
	/// </summary>
	public enum AppRequestCode
	{
		/// <summary>
		/// The e-mail to technical support.
		/// </summary>
		EmailRequestCode = 2
	}
}
