namespace Brirarel.Util
{
	/// <summary>
	/// Intent actions and extra keys shared by the push receiver service, the in-app broadcast
	/// receiver and its registration; named like the other com.brirarel.mobile keys.
	/// </summary>
	public static class IntentExtrasKeys
	{
		/// <summary>
		/// Action of the in-app broadcast that carries a received push notification.
		/// </summary>
		public static readonly string Broadcast = "com.brirarel.mobile.Action_PushNotificationReceived";

		/// <summary>
		/// Bundle extra of that broadcast holding the push notification's data.
		/// </summary>
		public static readonly string PushNotification = "com.brirarel.mobile.PushNotification";
	}
}
