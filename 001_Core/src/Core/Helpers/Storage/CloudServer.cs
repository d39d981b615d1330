/*
 * Represents a cloud account that fronts several servers. Connect fetches JSON from the account
 * address, connects a SelfManagedServer for each listed URL in parallel, and merges their channel
 * trees, channel lists and feature flags into this object's own config. The internal servers are
 * kept in InternalServers, and push subscribe and unsubscribe fan out over them. Secure connection
 * always reads true and the directory-user flag always false, and their setters do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.ChannelsTree;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static SharedLogic;

namespace Core.Helpers.Storage
{
    public class CloudServer : IServer
    {
        /// <summary>
        /// Newtonsoft fails deserialization when this property is absent from the JSON.
        /// </summary>
        [JsonRequired]
        public List<SelfManagedServer> InternalServers {get; }

        IServerConfig _config = new ServerConfig();

        public CloudServer()
        {
            Views = new List<GridView>();
            InternalServers = new List<SelfManagedServer>();
        }

        public IServerConfig ServerConfig => _config;

        public Guid ServersStorageId { get; set; }

        public bool IsActiveDirectoryUser
        {
            get => false;
            set {}
        }

        public string IpAddress { get; set; }
        public string Host { get; }
        public string NetworkPort { get; }
        public string Name { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public bool IsDemoServer { get; set; }
        public ServerType ServerType => ServerType.Cloud;
        public bool IsSecureConnection {
            get => true;
            set { }
        }

        public Guid LastViewId { get; set; }
        public bool IsPushNotificationActive { get; set; }
        public List<GridView> Views { get; }

        public bool NeedOverrideCertificateValidation => false;

        public async Task Connect(IConnectionServerManager connectionServerManager, CancellationToken cancellationToken)
        {
            var connectionInfo = await RequestConnectionInfo();
            if (connectionInfo == null)
            {
                throw new HttpRequestException("fail get connection info");
            }

            cancellationToken.ThrowIfCancellationRequested();

            var serverUserName = connectionInfo.GetValue("serverLogin")?.ToString();

            // Every URL is connected concurrently; if any connection throws, awaiting WhenAll
            // rethrows and InternalServers keeps its previous contents, because it is cleared only
            // afterwards.
            var serversUrls = connectionInfo.GetValue("serversUrls")?.Values<string>();
            var servers = await Task.WhenAll(serversUrls.Select(serverUrl => GetCloudServerAsync(serverUrl, serverUserName, cancellationToken, connectionServerManager )));

            InternalServers.Clear();
            foreach (var server in servers)
            {
                InternalServers.Add((SelfManagedServer)server);
            }

            // A fresh root with an empty item collects the nodes of every internal server,
            // replacing any earlier tree.
            ServerConfig.SecObjectInfo = new TreeNode<ChannelNodeItem>(new ChannelNodeItem(), null);

            ServerConfig.ActiveChannels.Clear();
            foreach (var server in servers)
            {
                ServerConfig.SecObjectInfo.Children.AddRange(server.ServerConfig.SecObjectInfo.GetAllNodes());
                foreach (var commonCamera in server.ServerConfig.ActiveChannels)
                {
                    // Channels are de-duplicated by CameraId, with the first server in URL order
                    // winning; for example, servers listing X,Y and Y,Z give X,Y,Z.
                    if (ServerConfig.ActiveChannels.All(cam => cam.CameraId != commonCamera.CameraId))
                    {
                        ServerConfig.ActiveChannels.Add(commonCamera);
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Default views are built from the merged channel list only when no views exist, so
            // later connects keep the existing views.
            if (Views.Count == 0)
                this.CreateDefaultViews();

            cancellationToken.ThrowIfCancellationRequested();

            // Sound and PTZ are offered when at least one merged channel supports them; push is
            // always allowed for cloud accounts.
            ServerConfig.EnabledFeatures.CanReceivePush = true;
            ServerConfig.EnabledFeatures.CanReceiveSound = ServerConfig.ActiveChannels.Any(c => c.IsSoundEnabled);
            ServerConfig.EnabledFeatures.CanPtz = ServerConfig.ActiveChannels.Any(c => c.IsPtzEnabled);
        }
        
        /// <summary>
        /// The copy gets a new Views list holding the same GridView objects, a config from GetCopy,
        /// and an empty InternalServers list.
        /// </summary>
        public IServer GetServerCopy()
        {
            var server = new CloudServer
            {
                ServersStorageId = ServersStorageId,
                IpAddress = IpAddress,
                Name = Name,
                Password = Password,
                User = User,
                IsSecureConnection = IsSecureConnection,
                IsPushNotificationActive = IsPushNotificationActive,
                LastViewId = LastViewId
            };

            server.Views.AddRange(Views);
            server._config = ServerConfig.GetCopy();
            return server;
        }

        public async Task<PushSubscriptionCommandResult> SubscribeToPushAsync(IConnectionServerManager connectionServerManager)
        {
            var results = await Task.WhenAll(InternalServers
                .Select(connectionServerManager.SubscribeServerToPushAsync));

            // Succeeds if any internal server subscribed; with no internal servers WhenAll yields
            // nothing and the result is Fail.
            return results.Any(result => result == PushSubscriptionCommandResult.Success) ? PushSubscriptionCommandResult.Success : PushSubscriptionCommandResult.Fail;
        }

        public async Task<PushSubscriptionCommandResult> UnsubscribeToPushAsync(IConnectionServerManager connectionServerManager)
        {
            // With no servers there is nothing to undo, so this reports Success, unlike
            // subscribing.
            if (InternalServers.Count == 0)
            {
                return PushSubscriptionCommandResult.Success;
            }

            var results = await Task.WhenAll(InternalServers
                .Select(connectionServerManager.UnsubscribeServerToPushAsync));

            return results.Any(result => result == PushSubscriptionCommandResult.Success) ? PushSubscriptionCommandResult.Success : PushSubscriptionCommandResult.Fail;
        }

        /// <summary>
        /// Sends the cloud credentials to the account address through the shared client and returns
        /// the body parsed as JSON; a non-success status throws HttpRequestException carrying the
        /// status code.
        /// </summary>
        async Task<JObject> RequestConnectionInfo()
        {
            var connectionParams = new ConnectionParameters.ServerConnectionParams(IpAddress, User,Password, false);
            SharedHttpClient.SetAuthorizationHeader(connectionParams);
            var result = await SharedHttpClient.GetAsync(IpAddress, connectionParams);

            if (!result.IsSuccessStatusCode)
            {
                throw new HttpRequestException($"Couldn't get servers info. Code: {result.StatusCode}");
            }

            return JObject.Parse(await result.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Builds a secure self-managed server for one URL using the login from the connection
        /// info. It connects that server without the profile, view and smart-assistant steps of
        /// SelfManagedServer.Connect, then applies this account's push preference.
        /// </summary>
        async Task<IServer> GetCloudServerAsync(string serverUrl, string serverUserName, CancellationToken cancellationToken, IConnectionServerManager connectionServerManager)
        {
            // Each internal server gets a new random storage id and certificate override off. Its
            // password is the account password passed through Md5Hash.GetMd5Hash, or the password
            // as is when it is null or empty.
            var commonServer = new SelfManagedServer
            {
                IpAddress = serverUrl,
                IsSecureConnection = true,
                IsActiveDirectoryUser = false,
                IsPushNotificationActive = true,
                User = serverUserName,
                Password = string.IsNullOrEmpty(Password) ? Password : Md5Hash.GetMd5Hash(Password),
                ServersStorageId = Guid.NewGuid(),
                NeedOverrideCertificateValidation = false
            };
            await commonServer.ConnectToServerAsync(connectionServerManager, cancellationToken);

            // The result of this subscription call is not checked.
            if (IsPushNotificationActive)
                await connectionServerManager.SubscribeServerToPushAsync(commonServer);
            else
                await connectionServerManager.UnsubscribeServerToPushAsync(commonServer);

            cancellationToken.ThrowIfCancellationRequested();
            return commonServer;
        }
    }
}
