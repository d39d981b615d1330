using System;
using System.Collections.Generic;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// The user's list of servers, kept across app starts.
    /// </summary>
    public interface IServersStorage
    {
        /// <summary>
        /// Raised after a server is saved or removed.
        /// </summary>
        event EventHandler ServersUpdated;

        IEnumerable<IServer> GetAllServers();

        /// <summary>
        /// The server stored under this ServersStorageId, or null.
        /// </summary>
        IServer GetServer(Guid serversStorageId);

        /// <summary>
        /// The first stored server whose ServerConfig.ServerId matches; a cloud account matches
        /// through its internal servers, and returnInternalServer gives that internal server
        /// instead of the account. Null if none.
        /// </summary>
        IServer GetServerByServerId(Guid serverId, bool returnInternalServer = false);

        /// <summary>
        /// As GetServerByServerId, but the matching server's user must be userName too.
        /// </summary>
        IServer FindServer(Guid serverId, string userName);

        /// <summary>
        /// Adds the server, or replaces the stored one with the same ServersStorageId.
        /// </summary>
        void SaveServer(IServer server);

        void RemoveServer(IServer server);
    }
}
