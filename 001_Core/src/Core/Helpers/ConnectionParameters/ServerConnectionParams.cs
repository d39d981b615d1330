/*
 * Immutable server address and credentials together with a flag that selects Active Directory
 * sign-in, which GetUserType turns into one of two user type strings.
 */
namespace Core.Helpers.ConnectionParameters
{
    public class ServerConnectionParams
    {
        public ServerConnectionParams(string url, string user, string password, bool useActiveDirectory = false)
        {
            Url = url;
            User = user;
            Password = password;
            UseActiveDirectory = useActiveDirectory;
        }

        public string Url { get; }

        public string User { get; }

        public string Password { get; }

        public bool UseActiveDirectory { get; }

        private const string UserTypeActiveDirectory = "ActiveDirectory";
        private const string UserTypeBrirarel = "Internal";

        /// <summary>
        /// Returns "ActiveDirectory" when the flag is set and "Internal" otherwise.
        /// </summary>
        public string GetUserType()
        {
            return UseActiveDirectory ? UserTypeActiveDirectory : UserTypeBrirarel;
        }
    }
}
