namespace Common.Util
{
	/// <summary>
	/// What a server of the old storage was known to support; unknown features read as false.
	/// </summary>
	public class ServerCapabilities
	{
		public bool IsArchiveSupported { get; set; }

		public bool IsH264Supported { get; set; }

		public bool IsMobilePushSupported { get; set; }

		/// <summary>
		/// Whether the server hands out its own views (profiles).
		/// </summary>
		public bool IsProfilesSupported { get; set; }

		public bool IsPtzSupported { get; set; }

		public bool IsSmartAssistantSupported { get; set; }
	}
}
