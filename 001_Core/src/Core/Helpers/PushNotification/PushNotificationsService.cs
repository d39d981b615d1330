/*
 * Puts push-notification storage, subscription commands, token lookup and server storage behind
 * one service. Notifications from the platform push service are raised again as
 * NotificationReceived, and stored messages are read or removed through the storage. Subscribing
 * and unsubscribing pass each server's address and credentials to the subscription executor.
 * SendDeviceInfoToPushServer gathers the device id, token, app version, brand, platform and the
 * servers with push enabled, and posts them as JSON to the push server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
namespace Core.Helpers.PushNotification
{
    public class PushNotificationsService : IPushNotificationsService
    {
        public event EventHandler<INotificationMessage> NotificationReceived;

        /// <summary>
        /// pushNotificationService is used only to attach the handler and is not stored.
        /// </summary>
        public PushNotificationsService(IPushNotificationsStorage pushNotificationsStorage, IPushSubscriptionExecutor obsoletePushNotificationExecutor, ILogger logger,
            IPushTokenProcessor pushTokenProcessor, IServersStorage serversStorage, IEnvironmentService environmentService, IPushNotificationService pushNotificationService)
        {
            _pushNotificationsStorage = pushNotificationsStorage;
            pushNotificationService.PushNotificationReceived += OnPushNotificationReceived;
            _obsoletePushNotificationExecutor = obsoletePushNotificationExecutor;
            _logger = logger;
            _pushTokenProcessor = pushTokenProcessor;
            _serversStorage = serversStorage;
            _environmentService = environmentService;
        }
        /// <summary>
        /// Returns whatever the token processor outputs, without checking whether it reported a
        /// usable token.
        /// </summary>
        public string GetToken()
        {
            _pushTokenProcessor.TryGetPushToken(out var token);
            return token;
        }
        /// <summary>
        /// The server's IP address serves as the base URL. The executor's result is returned
        /// unchanged, and only the log message depends on it.
        /// </summary>
        public async Task<PushSubscriptionCommandResult> SubscribeToServerAsync(IServer server)
        {
            string userTypeName = server.GetUserTypeName();
            PushSubscriptionCommandResult result = await _obsoletePushNotificationExecutor.TrySubscribeAsync(server.IpAddress, server.User, server.Password, userTypeName);
            if (result != PushSubscriptionCommandResult.Success)
            {
                _logger.LogInfo($"Couldn't subscribe for push messages receiving. Result: {result}");
                return result;
            }
            _logger.LogInfo($"Success subscribe for push messages receiving. server = {server.IpAddress}");
            return result;
        }
        /// <summary>
        /// Mirrors SubscribeToServerAsync, using the unsubscribe command.
        /// </summary>
        public async Task<PushSubscriptionCommandResult> UnSubscribeToServerAsync(IServer server)
        {
            string userTypeName = server.GetUserTypeName();
            PushSubscriptionCommandResult result = await _obsoletePushNotificationExecutor.TryUnsubscribeAsync(server.IpAddress, server.User, server.Password, userTypeName);
            if (result != PushSubscriptionCommandResult.Success)
            {
                _logger.LogInfo($"Couldn't execute unsubscribe command. Result: {result}");
                return result;
            }
            _logger.LogInfo($"Success unsubscribe for push messages receiving. server = {server.IpAddress}");
            return result;
        }

        public IEnumerable<INotificationMessage> GetAllNotifications()
        {
            return _pushNotificationsStorage.GetAll();
        }

        public void RemoveMessage(INotificationMessage message)
        {
            _pushNotificationsStorage.RemoveMessage(message);
        }

        public void ClearAll()
        {
            _pushNotificationsStorage.ClearAll();
        }
        /// <summary>
        /// Creates a new HttpClient per call, based at the push server address from the
        /// environment, and resolves "api/mobileinfo" against it by standard URI rules. The
        /// response status is not inspected; only thrown exceptions are logged, and they are not
        /// rethrown.
        /// </summary>
        private async Task SendDeviceInfoAsync(DeviceInfo deviceInfo)
        {
            var jsonInStringFormat = JsonConvert.SerializeObject(deviceInfo);
            try
            {
                using (var client = new HttpClient { BaseAddress = new Uri(_environmentService.EnvironmentParameters.WebServicesAddresses.PushServerAddress) })
                {
                    StringContent content = new StringContent(jsonInStringFormat, Encoding.UTF8, "application/json");
                    await client.PostAsync($"api/mobileinfo", content);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "cd347ca2-5eff-44d8-8740-a645ad3ca7d5", "fail send device info on push server", false);
            }
        }

        /// <summary>
        /// Sends nothing when no push token is available. DeviceInfo property names become the JSON
        /// field names.
        /// </summary>
        public async Task SendDeviceInfoToPushServer()
        {
            if (!_pushTokenProcessor.TryGetPushToken(out string token)) return;
            List<IServer> allServers = _serversStorage.GetAllServers().ToList();
            List<ServerInfo> serversList = FillServersList(allServers);
            var deviceInfo = new DeviceInfo
            {
                DeviceId = _environmentService.DeviceInfo.DeviceId.ToString(),
                Token = token,
                AppVersion = AppInfo.VersionString,
                ServersWithEnabledPushNotifications = serversList,
                BrandName = _environmentService.BrandInfo.Brand.ToString(),
                PlatformName = Device.RuntimePlatform
            };
            await SendDeviceInfoAsync(deviceInfo);
        }

        /// <summary>
        /// Skips servers with push disabled. Every other server that is not self-managed is cast to
        /// CloudServer, and each of its internal servers is listed with its own id and user. For
        /// example, one cloud server with two internal servers plus one self-managed server give
        /// three entries.
        /// </summary>
        private List<ServerInfo> FillServersList(List<IServer> allServers)
        {
            List<ServerInfo> serversList = new List<ServerInfo>();
            foreach (IServer server in allServers)
            {
                if (!server.IsPushNotificationActive) continue;
                if (server.ServerType != ServerType.SelfManagedServer)
                {
                    ((CloudServer)server).InternalServers.ForEach(ser => serversList.Add(
                       new ServerInfo { ServerId = ser.ServerConfig.ServerId.ToString(), UserName = ser.User }));
                }
                else
                {
                    serversList.Add(new ServerInfo
                    { ServerId = server.ServerConfig.ServerId.ToString(), UserName = server.User });
                }
            }
            return serversList;
        }

        /// <summary>
        /// Subscribers run synchronously on the thread that raised the platform event.
        /// </summary>
        private void OnPushNotificationReceived(INotificationMessage notificationMessage)
        {
            NotificationReceived?.Invoke(this, notificationMessage);
        }
        private readonly ILogger _logger;
        private readonly IPushSubscriptionExecutor _obsoletePushNotificationExecutor;
        private readonly IPushNotificationsStorage _pushNotificationsStorage;
        private readonly IPushTokenProcessor _pushTokenProcessor;
        private readonly IServersStorage _serversStorage;
        private readonly IEnvironmentService _environmentService;
        /// <summary>
        /// Serialized by Json.NET as the request body of the device-info post.
        /// </summary>
        private class DeviceInfo
        {
            public string Token { get; set; }
            public List<ServerInfo> ServersWithEnabledPushNotifications { get; set; }
            public string DeviceId { get; set; }
            public string AppVersion { get; set; }
            public string BrandName { get; set; }
            public string PlatformName { get; set; }
        }

        private class ServerInfo
        {
            public string ServerId { get; set; }
            public string UserName { get; set; }
        }
    }
}
