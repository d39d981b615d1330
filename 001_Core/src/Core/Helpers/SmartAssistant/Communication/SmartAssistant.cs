/*
 * Wraps a network proxy to the assistant service. Outgoing text, photos and face-context resets
 * become Message objects stamped with the user account and the current language. Incoming messages
 * go to the UI, have their action run on the device (show a camera, show a view, take a photo,
 * clear face context) and raise events for their attachments. The proxy's requests for views and
 * systems are answered from the current server and the server storage. Connection loss sets the
 * status to Error and reconnecting sets it to Standby. Construct the object, call ConnectAsync,
 * then StartSessionAsync; Dispose detaches the proxy handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Settings;
using Core.Helpers.SmartAssistant.Communication.Dto;
using Core.Helpers.SmartAssistant.Communication.NetworkLayer;
using Core.Helpers.SmartAssistant.Model;
using Core.Helpers.SmartAssistant.Services;
using Core.Helpers.Storage;
using Newtonsoft.Json.Linq;

namespace Core.Helpers.SmartAssistant.Communication
{
    public class SmartAssistant : IDisposable
    {
        public const string FirstVersionWithSmartAssistant = "3.2.0";
        
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly ISmartAssistantNetworkProxy _assistantNetworkProxy;
        private readonly ConnectionParameters _connectionParameters;
        private readonly IFacePhotoService _facePhotoService;
        private readonly ILogger _logger;
        private readonly IServersStorage _serversStorage;
        private readonly UserAccount _userAccount;
        private readonly IConnectionServerManager _connectionServerManager;
        /// <summary>
        /// Set to Standby in the constructor and then changed only through ChangeStatus, which the
        /// connection-lost and reconnect handlers also call.
        /// </summary>
        private SmartAssistantStatus _status;

        public SmartAssistant(ISmartAssistantNetworkProxy assistantNetworkProxy,
            IConnectionServerManager connectionServerManager, IServersStorage serversStorage,
            IFacePhotoService facePhotoService, IAppSettingsManager appSettingsManager, ConnectionParameters connectionParameters, ILogger logger)
        {
            _logger = logger;
            _connectionServerManager = connectionServerManager;
            _serversStorage = serversStorage;
            _facePhotoService = facePhotoService;
            _appSettingsManager = appSettingsManager;
            _connectionParameters = connectionParameters;
            _status = SmartAssistantStatus.Standby;

            // The UTC offset is read once, here, so every message this instance sends carries that
            // offset even if the local zone changes later.
            var timeZone       = TimeZoneInfo.Local;

            // One account object is shared by every outgoing message built in
            // SendMessageToAssistantAsync.
            _userAccount = new UserAccount
            {
                UserId = _connectionParameters.UserId,
                DevicePushToken= _connectionParameters.DevicePushToken,
                Platform = _connectionParameters.PlatformName,
                UserTimeZoneOffset = timeZone.GetUtcOffset(DateTime.Now)
            };

            _assistantNetworkProxy = assistantNetworkProxy;
            // Each handler attached here is detached in Dispose, so the two lists must be kept in
            // step.
            _assistantNetworkProxy.Reconnected += OnReconnected;
            _assistantNetworkProxy.ConnectionLost += OnConnectionLost;
            _assistantNetworkProxy.AssistantMessageReceived += OnAssistantMessageReceived;
            _assistantNetworkProxy.SystemsRequested += OnSystemsRequested;
            _assistantNetworkProxy.ViewsRequested += OnViewsRequested;
        }

        /// <summary>
        /// Событие, сообщающее о том, что получено новое сообщение от ассистента
        /// </summary>
        public event EventHandler<Message>? MessageReceived;

        /// <summary>
        /// Получены действия, которые относятся к текущему контексту на стороне сервера
        /// </summary>
        public event EventHandler<IEnumerable<CardAction>>? ContextActionsReceived;

        /// <summary>
        /// Изменен контекст лиц
        /// </summary>
        public event EventHandler<string?>? FaceContextChanged;

        /// <summary>
        /// Необходимо отобразить отчет на экране устройства
        /// </summary>
        public event EventHandler<GridView>? ShowViewRequested;

        /// <summary>
        /// Необходимо отобразить изображение с камеры видеонаблюдения на экране устройства
        /// </summary>
        public event EventHandler<Guid>? ShowCameraRequested;

        /// <summary>
        /// Статус SA клиента изменился
        /// </summary>
        public event EventHandler<SmartAssistantStatus>? AssistantStatusChanged;

        /// <summary>
        /// Завершение работы с SmartAssistant
        /// </summary>
        public void Dispose()
        {
            _assistantNetworkProxy.Reconnected -= OnReconnected;
            _assistantNetworkProxy.ConnectionLost -= OnConnectionLost;
            _assistantNetworkProxy.AssistantMessageReceived -= OnAssistantMessageReceived;
            _assistantNetworkProxy.SystemsRequested -= OnSystemsRequested;
            _assistantNetworkProxy.ViewsRequested -= OnViewsRequested;
        }

        /// <summary>
        /// Подключение к SA
        /// </summary>
        /// <returns>Задача выполнения операции</returns>
        public async Task ConnectAsync()
        {
            await _assistantNetworkProxy.ConnectAsync(_connectionParameters);
        }

        /// <summary>
        /// Запускает сессию SmartAssistant
        /// </summary>
        public async Task StartSessionAsync()
        {
            // Sent without raising MessageReceived, so the "/start" command is neither shown nor
            // stored by listeners of that event.
            await SendMessageToAssistantAsync(false, "/start");
        }

        /// <summary>
        /// Выполнить любой запрос по тексту без голоса
        /// </summary>
        /// <param name="textMessage">Текст сообщения</param>
        /// <returns>Задача выполнения операции</returns>
        public async Task SendTextMessageAsync(string textMessage)
        {
            // Passing true raises MessageReceived before the network send, so the UI and message
            // storage get the user's text even if the send then throws.
            await SendMessageToAssistantAsync(true, textMessage);
        }

        /// <summary>
        /// Сбросить контекст лиц
        /// </summary>
        /// <returns>Задача выполнения операции</returns>
        public async Task ResetFaceContextAsync()
        {
            var serverAction = new CardAction
            {
                Type = ActionType.ClearContext
            };

            // Empty text with a ClearContext action is sent to the server. FaceContextChanged is
            // not raised here; locally it fires when an incoming message carries a ClearContext
            // action or a FaceContext attachment.
            await SendMessageToAssistantAsync(false, string.Empty, null, serverAction);
        }

        /// <summary>
        /// Изменить состояние
        /// </summary>
        /// <param name="smartAssistantStatus">Новое состояние</param>
        public void ChangeStatus(SmartAssistantStatus smartAssistantStatus)
        {
            _status = smartAssistantStatus;
            // Raised on every call, even when the new status equals the current one.
            AssistantStatusChanged?.Invoke(this, _status);
        }

        /// <summary>
        /// Получить ключ для доступа к речевым сервисам
        /// </summary>
        public Task<string?> GetSpeechServicesKeyAsync()
        {
            return _assistantNetworkProxy.GetSpeechServicesKeyAsync();
        }

        /// <summary>
        /// An async void handler has no caller that could observe an exception, so the whole body
        /// is wrapped and failures are only logged.
        /// </summary>
        private async void OnViewsRequested(object? sender, Guid requestId)
        {
            try
            {
                // Views come from the server currently selected in the connection manager, reduced
                // to id and name. The reply is matched to the request through requestId.
                var clientSideViews = _connectionServerManager.CurrentServer.Views
                    .Select(v => new View {Id = v.ViewId, Name = v.ViewName}).ToList();

                await _assistantNetworkProxy.SendViewsAsync(requestId, clientSideViews);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "87477ead-244e-4e78-a6f1-53071bf244c4", "Sending views to SA service error");
            }
        }

        private async void OnSystemsRequested(object? sender, Guid requestId)
        {
            try
            {
                var allServers = _serversStorage.GetAllServers();
                // Every stored server is reported, not only the current one, with its storage id
                // used as the system id.
                var clientSideSystems = allServers.Select(s => new Dto.System
                {
                    Id = s.ServersStorageId,
                    Name = s.Name
                }).ToList();

                await _assistantNetworkProxy.SendSystemsAsync(requestId, clientSideSystems);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "87477ead-244e-4e78-a6f1-53071bf244c4", "Sending views to SA service error");
            }
        }

        private void OnConnectionLost(object? sender, EventArgs e)
        {
            ChangeStatus(SmartAssistantStatus.Error);
        }

        /// <summary>
        /// The three steps are independent, so one message may show text, run an action and carry
        /// attachments, and they run in this order. An exception in any step, for example a
        /// malformed GUID in a camera or view action, skips the later steps and is logged.
        /// </summary>
        private async void OnAssistantMessageReceived(object? sender, Message assistantMessage)
        {
            try
            {
                // передаем сообщение в UI
                if (!string.IsNullOrEmpty(assistantMessage.Text))
                {
                    // Messages with empty or null text, such as ones carrying only an action or
                    // attachments, are not passed on, so they are neither shown nor stored.
                    MessageReceived?.Invoke(this, assistantMessage);
                }

                // если мы получили сообщение, в котором есть команда к исполнению,
                // исполняем ее.
                if (assistantMessage.Action != null)
                {
                    await ExecuteClientSideActionAsync(assistantMessage.Action);
                }

                // выполняем логику для полученных вложений
                if (assistantMessage.Attachments?.Count > 0)
                {
                    ProcessServiceAttachments(assistantMessage.Attachments);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "d40ac9db-f7d1-496e-9524-1a298eb1b53d", "Couldn't process SA command", true);
            }
        }

        private void ProcessServiceAttachments(List<Attachment> attachments)
        {
            foreach (var attachment in attachments)
            {
                switch (attachment.ContentType)
                {
                    case AttachmentType.HeroCard:
                        // HeroCard content is read as a JSON array of actions. Any other content
                        // yields a null list, and the event is still raised with that null.
                        var actionsJson = attachment.Content as JArray;
                        var actions = actionsJson?.Select(caj => caj.ToObject<CardAction>()).ToList();

                        ContextActionsReceived?.Invoke(this, actions);
                        break;
                    case AttachmentType.FaceContext:
                        // Content that is not a string gives null, the same value the ClearContext
                        // action passes to this event.
                        var faceContext = attachment.Content as string;
                        FaceContextChanged?.Invoke(this, faceContext);
                        break;
                }
            }
        }

        private async Task ExecuteClientSideActionAsync(CardAction clientSideAction)
        {
            // Action types without a case here are ignored.
            switch (clientSideAction.Type)
            {
                case ActionType.ShowCamera:
                    ProcessShowCamera(clientSideAction.Text);
                    break;
                case ActionType.ShowView:
                    ProcessShowClientView(clientSideAction.Text);
                    break;
                case ActionType.OpenPhoto:
                    await ProcessTakePhoto();
                    break;
                case ActionType.ClearContext:
                    FaceContextChanged?.Invoke(this, null);
                    break;
            }
        }

        private void ProcessShowCamera(string channelIdStr)
        {
            // Guid.Parse throws on a malformed id, and that exception reaches the catch in
            // OnAssistantMessageReceived.
            var channelId = Guid.Parse(channelIdStr);
            ShowCameraRequested?.Invoke(this, channelId);
        }

        private void ProcessShowClientView(string viewIdStr)
        {
            //отобразить клиентскую сторону
            var viewId = Guid.Parse(viewIdStr);
            // Only views known to the current server are shown. An id with no match raises no
            // event.
            var clientSideView = _connectionServerManager.CurrentServer.Views.FirstOrDefault(v => v.ViewId == viewId);
            if (clientSideView != null)
            {
                ShowViewRequested?.Invoke(this, clientSideView);
            }
        }

        private async Task ProcessTakePhoto()
        {
            var photoResult = await _facePhotoService.GetFacePhotoAsync();

            // When no photo is taken, the localized cancel text is sent without raising
            // MessageReceived, so it is neither shown nor stored.
            if (!photoResult.IsPhotoTaken)
            {
                await SendMessageToAssistantAsync(false, LocalizationResource.Cancel);
                return;
            }

            var attachments = new List<Attachment>
            {
                new Attachment
                {
                    // The photo is sent as Base64 text. IterativeMessageStorage keeps only this
                    // attachment type and decodes it back to bytes before saving.
                    ContentType = AttachmentType.JpegBase64,
                    Content = Convert.ToBase64String(photoResult.PhotoBytes)
                }
            };

            // True makes the photo message appear in MessageReceived, and therefore in message
            // storage, even though its text is empty.
            await SendMessageToAssistantAsync(true, string.Empty, attachments);
        }

        private void OnReconnected(object? sender, EventArgs e)
        {
            ChangeStatus(SmartAssistantStatus.Standby);
        }

        private async Task SendMessageToAssistantAsync(bool needRaiseMessageEvent, string text,
            List<Attachment>? attachments = null, CardAction? serverAction = null)
        {
            // The language is read from settings on every send, so a change of language applies
            // from the next message.
            var message = new Message
            {
                Timestamp = DateTime.UtcNow,
                Author = MessageAuthor.User,
                User = _userAccount,
                Text = text,
                Attachments = attachments,
                Action = serverAction,
                Locale = _appSettingsManager.GetSettings().Language.ToString()
            };

            // Only user text and photo messages pass true, which places them in the
            // MessageReceived stream alongside the assistant's replies.
            if (needRaiseMessageEvent)
            {
                MessageReceived?.Invoke(this, message);
            }

            await _assistantNetworkProxy.SendMessageAsync(message);
        }
    }
}
