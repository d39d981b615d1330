/*
 * Turns the string extras of a push payload Bundle into an INotificationMessage. The whole parse
 * runs once in the constructor, and GetMessage returns that stored result on every call. Non-CCTV
 * types become a message carrying only text, timestamp, type and attached data. CCTV messages are
 * resolved against IServersStorage and are replaced by a NullNotificationMessage when the server
 * is not found, lacks the push feature or has push switched off. CCTV is also the type used when
 * the payload names none. Any exception while parsing is logged and likewise yields a
 * NullNotificationMessage.
 */
using System;
using Android.OS;
using Manager;
using Core.Helpers.PushNotification;
using Core.Helpers.Storage;

namespace Brirarel.Notifications
{
    public class AndroidRawPushData : IRawPushData
    {
        private const string ServerIdKey = "ServerId";
        private const string ChannelIdKey = "ChannelId";
        private const string TimestampKey = "DateTime";
        private const string MessageKey = "MessageText";
        private const string SubjectKey = "ChannelName";
        private const string NotificationTypeKey = "NotificationType";
        private const string AttachedDataKey = "AttachedData";
        private const string UserNameKey = "UserName";

        private readonly INotificationMessage _message;

        public AndroidRawPushData(Bundle data, IServersStorage serversStorage)
        {
            _message = Parse(data, serversStorage);
        }

        public INotificationMessage GetMessage()
        {
            return _message;
        }

        private INotificationMessage Parse(Bundle data, IServersStorage serversStorage)
        {
            try
            {
                // Enum.Parse throws on a value that is not a NotificationType member, or on null,
                // and the catch below turns that into a NullNotificationMessage. A missing key
                // means CctvNotification.
                NotificationType notificationType = data.ContainsKey(NotificationTypeKey) 
                    ? (NotificationType)Enum.Parse(typeof(NotificationType), 
                    data.GetString(NotificationTypeKey))
                    : NotificationType.CctvNotification;
                string messageText = data.ContainsKey(MessageKey) ?
                                                        data.GetString(MessageKey) : string.Empty;
                var timestampString = data.ContainsKey(TimestampKey) ?
                                                        data.GetString(TimestampKey) : string.Empty;
                // The value must be the long produced by DateTime.ToBinary, the same form the
                // fullscreen intent uses later. A missing or empty value falls back to the current
                // UTC time, and a non-numeric one throws into the catch.
                DateTime timestamp = string.IsNullOrEmpty(timestampString) ?
                                                DateTime.UtcNow : DateTime.FromBinary(long.Parse(timestampString));
                if (notificationType != NotificationType.CctvNotification)
                {
                    // Read without a ContainsKey check, so a missing AttachedData key passes null
                    // through.
                    string attachedData = data.GetString(AttachedDataKey);
                    return new AndroidNotificationMessage(messageText, timestamp, notificationType, attachedData);
                }
                var serverIdString = data.ContainsKey(ServerIdKey) ?
                                                         data.GetString(ServerIdKey) : string.Empty;
                Guid serverId = string.IsNullOrEmpty(serverIdString) ?
                                                Guid.Empty : new Guid(serverIdString);
                string userName = data.ContainsKey(UserNameKey) ? data.GetString(UserNameKey) : string.Empty;
                // With a user name the server is matched by both id and user; without one, it is
                // matched by id alone.
                IServer serverModel = string.IsNullOrEmpty(userName) ? 
                    serversStorage.GetServerByServerId(serverId, false) : serversStorage.FindServer(serverId, userName);
                if (serverModel == null 
                    || !serverModel.ServerConfig.EnabledFeatures.CanReceivePush 
                    || !serverModel.IsPushNotificationActive)
                { return new NullNotificationMessage(); }
                // For cloud servers the payload id is replaced by the id in the server's own
                // config, so both id arguments below carry the config id.
                if (serverModel.ServerType == ServerType.Cloud)
                { serverId = serverModel.ServerConfig.ServerId; }
                string senderName = serverModel.Name;
                var channelIdString = data.ContainsKey(ChannelIdKey) ?
                                                            data.GetString(ChannelIdKey) : string.Empty;
                Guid channelId = string.IsNullOrEmpty(channelIdString) ?
                                                Guid.Empty : new Guid(channelIdString);
                string cameraName = data.ContainsKey(SubjectKey) ?
                                                     data.GetString(SubjectKey) : string.Empty;
                return new AndroidNotificationMessage(serverId, channelId,
                    senderName, cameraName, messageText, timestamp, 
                    serverModel.ServerConfig.ServerId, NotificationType.CctvNotification, 
                    string.Empty, userName);
            }
            catch (Exception ex)
            {
                AndroidApplicationManager.Log.LogError(ex, "hd4356t-88gh-hdr4-8ce9-bnvaq23nhg", "Создание уведомления", true);
            }

            return new NullNotificationMessage();
        }
    }
}
