using System;

namespace Core.Helpers.ArchiveTimeline.ArchiveFragments
{
    /// <summary>
    /// Server, credentials and channel of the archive fragments request.
    /// </summary>
    public class ArchiveFragmentsRequestParameters
    {
        public string ServerUrl { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// "Internal" or "ActiveDirectory", as ServerConnectionParams.GetUserType gives it.
        /// </summary>
        public string UserType { get; set; }

        public Guid ChannelId { get; set; }
    }
}
