/*
 * Bridges the client to the assistant's SignalR hub named ClientHub. ConnectAsync must run first:
 * it builds the connection with credentials and brand in the query string, registers three
 * server-to-client handlers that only re-raise as events, and starts it. The send methods and the
 * key request then invoke hub methods through the proxy it created. When the connection closes,
 * ConnectionLost fires and, with auto-reconnect on, one restart is tried after five seconds,
 * followed by Reconnected. Dispose detaches the close handler before stopping, so stopping does
 * not trigger a reconnect.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Logging;
using Core.Helpers.SmartAssistant.Communication.Dto;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Message = Core.Helpers.SmartAssistant.Communication.Dto.Message;

namespace Core.Helpers.SmartAssistant.Communication.NetworkLayer
{
    public class SignalRSmartAssistantNetworkProxy : ISmartAssistantNetworkProxy
    {
        private readonly bool _autoReconnect;
        private readonly ILogger _logger;
        /// <summary>
        /// Both created by ConnectAsync; every hub call and the reconnect depend on them.
        /// </summary>
        private IHubProxy _hubProxy;
        private HubConnection _connection;

        public SignalRSmartAssistantNetworkProxy(ILogger logger, bool autoReconnect = true)
        {
            _logger = logger ?? throw new ArgumentException(nameof(logger));
            _autoReconnect = autoReconnect;
        }

        public event EventHandler<Message> AssistantMessageReceived;
        public event EventHandler<Guid> ViewsRequested;
        public event EventHandler<Guid> SystemsRequested;

        public event EventHandler Reconnected;
        public event EventHandler ConnectionLost;

        public void Dispose()
        {
            // Nothing to release if ConnectAsync never ran.
            if (_connection == null)
            {
                return;
            }

            // Removed before Stop because stopping raises Closed, which would otherwise fire
            // ConnectionLost and schedule a restart.
            _connection.Closed -= OnConnectionClosedAsync;

            _connection.Stop();
            _connection.Dispose();
        }

        public async Task ConnectAsync(ConnectionParameters connParameters)
        {
            // Sent as query-string values with the connection requests; UserType is
            // ActiveDirectoryWithEncryptedPassword for directory accounts and Internal otherwise.
            Dictionary<string, string> queryParameters =
                new Dictionary<string, string> {
                    { nameof(connParameters.UserId), connParameters.UserId },
                    { nameof(connParameters.UserName), connParameters.UserName },
                    { nameof(connParameters.PasswordHash), connParameters.PasswordHash },
                    { nameof(connParameters.SystemToken), connParameters.SystemToken },
                    { nameof(connParameters.ServerId), connParameters.ServerId },
                    { "BrandName", connParameters.Brand.GetDescription() },
                    { "UserType", connParameters.IsActiveDirectoryUser ? "ActiveDirectoryWithEncryptedPassword" : "Internal" }
                };

            _connection = new HubConnection("https://" + connParameters.SmartAssistantAddress, queryParameters);
            // Default serializer settings, so the Dto attributes alone decide property names and
            // enum formatting.
            _connection.JsonSerializer = JsonSerializer.Create();
            _connection.Closed += OnConnectionClosedAsync;

            _hubProxy = _connection.CreateHubProxy("ClientHub");

            // Registered before Start, as the SignalR client requires, so server calls are
            // delivered from the moment the connection opens.
            _hubProxy.On<Message>("SendMessageToUser", OnDataMessageReceived);
            _hubProxy.On<Guid>("GetViews", OnViewsRequested);
            _hubProxy.On<Guid>("GetSystems", OnSystemsRequested);

            await _connection.Start();
        }

        public async Task SendMessageAsync(Message assistantRequest)
        {
            await _hubProxy.Invoke("SendMessageToSmartAssistant", assistantRequest);
        }

        public async Task SendViewsAsync(Guid requestId, List<View> views)
        {
            await _hubProxy.Invoke("SendViews", requestId, views);
        }

        public async Task SendSystemsAsync(Guid requestId, List<Core.Helpers.SmartAssistant.Communication.Dto.System> systems)
        {
            await _hubProxy.Invoke("SendSystems", requestId, systems);
        }

        public async Task<string> GetSpeechServicesKeyAsync()
        {
            // Awaits the hub method's string result; the literal must match the server's method
            // name, not this method's.
            return await _hubProxy.Invoke<string>("GetSpeechServicesTokenAsync");
        }

        private void OnSystemsRequested(Guid requestId)
        {
            SystemsRequested?.Invoke(this, requestId);
        }

        private void OnViewsRequested(Guid requestId)
        {
            ViewsRequested?.Invoke(this, requestId);
        }

        private void OnDataMessageReceived(Message assistantRequest)
        {
            AssistantMessageReceived?.Invoke(this, assistantRequest);
        }

        /// <summary>
        /// async void because Closed is a plain event; the catch keeps exceptions from escaping a
        /// method no caller awaits.
        /// </summary>
        private async void OnConnectionClosedAsync()
        {
            try
            {
                ConnectionLost?.Invoke(this, EventArgs.Empty);

                if (!_autoReconnect)
                {
                    return;
                }

                // One restart attempt after 5000 ms; if this Start fails the error is logged and
                // no further attempt is made here.
                await Task.Delay(5000);
                await _connection.Start();
                // Raised only after Start succeeds.
                Reconnected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex,
                                 "EC24C8AD-0362-43B2-857B-44C4BBEB8F11",
                                 "Smart assistant connection has been closed",
                                 true);
            }
        }
    }
}
