/*
 * Connects the UI to server connection work. Config and profile loading go to a
 * SelfManagedServerConfigLoader built in the constructor, and push subscriptions go to the
 * injected push service. At most one SmartAssistantConnectionKeeper is held at a time. The
 * requests to open a camera, an archive or a camera in a cell only raise the matching event, so
 * subscribers do the work, and with no subscribers the calls do nothing. Setting CurrentServer
 * likewise notifies listeners through ConnectedServerChanged.
 */
using Core.Helpers.Logging;
using Core.Helpers.Profiles;
using Core.Helpers.PushNotification;
using Core.Helpers.AppEnvironment;
using Core.Helpers.SmartAssistant.Communication;
using Core.Helpers.Storage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Helpers.Network
{
    public class ConnectionServerManager : IConnectionServerManager
    {
        public event EventHandler<IServer> ConnectedServerChanged;
        public event EventHandler<Guid> OpenCameraRequested;
        public event EventHandler<(Guid serverId, Guid channelId, DateTime timestamp)> OpenArchiveInFullScreenRequested;
        public event EventHandler<(Guid cameraId, int cellIndex)> OpenCameraInCellRequested;

        private readonly SelfManagedServerConfigLoader _configLoader;
        private readonly ILogger _logger;
        private readonly IPushNotificationsService _pushNotificationsService;

        private SmartAssistantConnectionKeeper _assistantConnectionKeeper;
        private IServer _currentServer;

        public ConnectionServerManager(
            IEnvironmentService environmentService,
            IPushNotificationsService pushNotificationsService,
            ILogger logger,
            IHttpClient httpClient)
        {
            _pushNotificationsService = pushNotificationsService;
            _logger = logger;

            _configLoader = new SelfManagedServerConfigLoader(
                httpClient,
                logger,
                environmentService);
        }

        public IServer CurrentServer
        {
            get => _currentServer;
            // The field is updated before ConnectedServerChanged fires, so handlers that read
            // CurrentServer see the new value. The event fires on every assignment, even when the
            // value is unchanged or null.
            set
            {
                _currentServer = value;
                ConnectedServerChanged?.Invoke(this, value);
            }
        }

        public void OpenCameraInFullScreen(Guid cameraId)
        {
            OpenCameraRequested?.Invoke(this, cameraId);
        }

        public void OpenArchiveInFullScreen(Guid serverId, Guid channelId, DateTime timestamp)
        {
            OpenArchiveInFullScreenRequested?.Invoke(this, (serverId, channelId, timestamp));
        }

        public void OpenCameraInCell(Guid cameraId, int cellIndex)
        {
            OpenCameraInCellRequested?.Invoke(this, (cameraId, cellIndex));
        }

        public Task<IEnumerable<Profile>> LoadProfilesAsync(IServer server)
        {
            return _configLoader.LoadProfilesAsync(server);
        }

        public void AttachSmartAssistant(IServer server)
        {
            // On the first call the field is null and nothing is disposed. Later calls release the
            // earlier keeper before its replacement is created and started.
            _assistantConnectionKeeper?.Dispose();
            _assistantConnectionKeeper = null;

            _assistantConnectionKeeper = new SmartAssistantConnectionKeeper(
                server,
                _logger);

            _assistantConnectionKeeper.Start();
        }

        public async Task<PushSubscriptionCommandResult> SubscribeServerToPushAsync(IServer server)
        {
            return await _pushNotificationsService.SubscribeToServerAsync(server);
        }

        public async Task<PushSubscriptionCommandResult> UnsubscribeServerToPushAsync(IServer server)
        {
            return await _pushNotificationsService.UnSubscribeToServerAsync(server);
        }

        public async Task ConnectToServerAndLoadConfigAsync(
            IServer server,
            CancellationToken cancellationToken)
        {
            var result = await _configLoader.ConnectToServerAndLoadConfigAsync(server, cancellationToken);
            // Any state other than Connected becomes an exception. ConnectionCancelled becomes
            // OperationCanceledException, so callers can treat it as ordinary cancellation, and
            // every other state is carried in a ServerConnectionException. Returning normally
            // means the connection succeeded.
            if (result != ServerConnectionState.Connected)
            {
                if (result == ServerConnectionState.ConnectionCancelled)
                {
                    throw new OperationCanceledException();
                }

                throw new ServerConnectionException(string.Empty, result);
            }
        }
    }
}
