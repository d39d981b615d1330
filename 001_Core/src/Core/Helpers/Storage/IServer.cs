using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;

namespace Core.Helpers.Storage
{
    /// <summary>
    /// A stored server: its address and credentials, the configuration loaded on connect and the
    /// user's views.
    /// </summary>
    public interface IServer
    {
        /// <summary>
        /// Local id of the stored entry; not the id the server reports (ServerConfig.ServerId).
        /// </summary>
        Guid ServersStorageId { get; set; }

        IServerConfig ServerConfig { get; }

        string IpAddress { get; set; }

        string Host { get; }

        string NetworkPort { get; }

        string Name { get; set; }

        string User { get; set; }

        string Password { get; set; }

        bool IsActiveDirectoryUser { get; set; }

        bool IsDemoServer { get; set; }

        ServerType ServerType { get; }

        bool IsSecureConnection { get; set; }

        bool IsPushNotificationActive { get; set; }

        List<GridView> Views { get; }

        Guid LastViewId { get; set; }

        bool NeedOverrideCertificateValidation { get; }

        Task Connect(IConnectionServerManager connectionServerManager, CancellationToken cancellationToken);

        Task<PushSubscriptionCommandResult> SubscribeToPushAsync(IConnectionServerManager connectionServerManager);

        Task<PushSubscriptionCommandResult> UnsubscribeToPushAsync(IConnectionServerManager connectionServerManager);

        /// <summary>
        /// A copy to edit without touching the stored server until it is saved.
        /// </summary>
        IServer GetServerCopy();
    }
}
