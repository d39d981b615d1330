/*
 * Sends push subscribe and unsubscribe commands to a server as an HTTP GET on its /mobilepush
 * endpoint. The request carries the device's push token, device id, platform and user type. Both
 * public methods pass into one routine that checks for a token, builds the URL, sends the request
 * and maps the reply text to a result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Xamarin.Essentials;

namespace Core.Helpers.PushNotification
{
    public class PushSubscriptionExecutor : IPushSubscriptionExecutor
    {
        public PushSubscriptionExecutor(IEnvironmentService environmentService, IPushTokenProcessor tokenProcessor, IHttpClient httpClient, ILogger logger)
        {
            _environmentService = environmentService;
            _httpClient = httpClient;
            _logger = logger;
            _tokenProcessor = tokenProcessor;
        }

        public Task<PushSubscriptionCommandResult> TrySubscribeAsync(string url, string login, string pass, string userType)
        {
            return ExecutePushSubscriptionCommandAsync(url, login, pass, userType, SubscriptionCommandType.SubscribeDevice);
        }

        public Task<PushSubscriptionCommandResult> TryUnsubscribeAsync(string url, string login, string pass, string userType)
        {
            return ExecutePushSubscriptionCommandAsync(url, login, pass, userType, SubscriptionCommandType.UnsubscribeDevice);
        }

        /// <summary>
        /// Returns NoDeviceToken when no token is set. It returns Fail on cancellation, on any
        /// other exception, or on a reply without "true", and Success otherwise. Any reply
        /// containing "true" in any letter case, such as "True", counts as success.
        /// </summary>
        private async Task<PushSubscriptionCommandResult> ExecutePushSubscriptionCommandAsync(string url, string login, string pass, string userType,
           SubscriptionCommandType commandType)
        {
            try
            {
                if (!_tokenProcessor.TryGetPushToken(out var deviceToken))
                {
                    _logger.LogError("d91802a0-3b6e-419a-89a3-b7f1b28730e3", $"NoDeviceToken: fail execute push {commandType} command for {url}");
                    return PushSubscriptionCommandResult.NoDeviceToken;
                }

                string responseString;

                try
                {
                    var uriString = GetUrl(url, userType, commandType, deviceToken);

                    // Only the ActiveDirectory user type makes the client use Kerberos
                    // authentication.
                    bool useKerberosAuthentification = userType == "ActiveDirectory";

                    responseString = await _httpClient.GetStringAsync(uriString, login, pass, useKerberosAuthentification, MimeType.NotSpecified);
                }
                catch (TaskCanceledException)
                {
                    _logger.LogError("11bd93cc-d046-43c9-9d54-062fd001fe04", $"OperationCancelled: fail execute push {commandType} command for {url}");
                    return PushSubscriptionCommandResult.Fail;
                }

                _logger.LogInfo($"PUSH RESULT: execute push {commandType} command for {url} has result: {responseString}");
                // A null reply throws here and is caught below as Fail.
                return responseString.ToLower().Contains("true") ? PushSubscriptionCommandResult.Success : PushSubscriptionCommandResult.Fail;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "4ec620ea-623e-4aed-a2c7-b50c9da9700a", $"fail execute push {commandType} command for {url}", false);
                return PushSubscriptionCommandResult.Fail;
            }
        }

        /// <summary>
        /// Prefixes the token with the app version; for example, version 1.2.3 and token abc give
        /// "AppVersion_1.2.3__abc". The device id fills both id and devicename. A command missing
        /// from the map throws KeyNotFoundException, which the caller reports as Fail.
        /// </summary>
        private string GetUrl(string url, string userType, SubscriptionCommandType commandType, string deviceToken)
        {
            string typeString = SubscriptionCommandTypes[commandType];
            string tokenForServer = $"AppVersion_{AppInfo.VersionString}__{deviceToken}";
            return $"{url}/mobilepush?mode={typeString}&token={tokenForServer}&id={_environmentService.DeviceInfo.DeviceId}&devicename={_environmentService.DeviceInfo.DeviceId}&os={_environmentService.DeviceInfo.PlatformName}&usertype={userType}";
        }
        private readonly IPushTokenProcessor _tokenProcessor;
        private readonly IEnvironmentService _environmentService;
        private readonly IHttpClient _httpClient;
        private readonly ILogger _logger;
        /// <summary>
        /// Maps each command to the mode value sent in the URL.
        /// </summary>
        private static readonly Dictionary<SubscriptionCommandType, string> SubscriptionCommandTypes = new Dictionary<SubscriptionCommandType, string>
            {
                {SubscriptionCommandType.UnsubscribeDevice, "UnsubscribeDevice"},
                {SubscriptionCommandType.SubscribeDevice, "SubscribeDevice"},
                {SubscriptionCommandType.RequestSubscriptionStatus, "IsDeviceSubscribed"}
            };
    }
}
