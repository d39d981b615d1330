/*
 * Holds the fixed reply texts that network code compares with server responses to recognise
 * specific failures, such as bad credentials, access denial, session limits, banned or blocked
 * users and refused HTTP connections.
 */
namespace Core.Helpers.Network
{
	public static class ConfigExResponseConstants
	{
		public static string IncorrectLoginOrPassword => "Incorrect login and/or password";
		public static string ServerIsNotConfigured => "Server is not configured";
		public static string UnknownRequest => "Unknown request";
		public static string AccessDenied => "Access denied";
		public static string SessionLimitReached => "The limit of simultaneous connections";
		public static string SessionBanned => "not allowed to connect to the cloud at the moment";
		public static string ConnectionRefused => "Connection refused";
		public static string UserBlocked => "User blocked";
		public static string AuthenticationRequired => "Authentication required";
		public static string ServerBlockHttp => "The server block HTTP connections";

        /// <summary>
        /// Unlike the members above, this is a static field set once when the type initialises, and
        /// its text is the same as its own name.
        /// </summary>
        public static string HttpsNotSupported = "HttpsNotSupported";
	}
}
