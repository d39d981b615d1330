namespace Resources.Loc.Localization
{
	/// <summary>
	/// Texts of the analytics reports, kept as a resource class is: one static property a text.
	/// They name events and parameters, so they stay the same in every language.
	/// </summary>
	public static class Resources
	{
		/// <summary>
		/// The event reported each time the fullscreen player opens a camera's stream.
		/// </summary>
		public static string LogClick_VideoStream => "Video stream opened";

		/// <summary>
		/// Parameter: the kind of server the stream comes from.
		/// </summary>
		public static string LogParams_ServerType => "Server type";

		/// <summary>
		/// Parameter: the stream quality asked for.
		/// </summary>
		public static string LogParams_VideoQuality => "Video quality";

		/// <summary>
		/// Parameter: the codec of the stream.
		/// </summary>
		public static string LogParams_VideoStreamCodec => "Video stream codec";
	}
}
