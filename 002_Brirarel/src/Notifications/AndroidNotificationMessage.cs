/*
 * Holds one push notification as a serializable value. The short constructor chains to the full
 * one and supplies only body, timestamp, type and attached data, so the ids are empty GUIDs and
 * the names are empty strings. Every new message starts unviewed, and IsViewed and ServerId can
 * still be changed afterwards. Equality exists only as an explicit IEquatable implementation. It
 * compares emptiness, sender and subject ids and names, body and timestamp, and ignores type,
 * attached data, user name, server id and viewed state.
 */
using System;
using System.Runtime.Serialization;
using Core.Helpers.PushNotification;

namespace Brirarel.Notifications
{
    [Serializable]
    public class AndroidNotificationMessage : INotificationMessage
    {
        /// <summary>
        /// OptionalField lets binary deserialization succeed when a stream lacks this field. The
        /// field is then left at its default: zero for the enum, null for the string.
        /// </summary>
        [OptionalField]
        private NotificationType _notificationType;

        [OptionalField]
        private string _attachedData;

        public AndroidNotificationMessage(string body, DateTime timestamp, NotificationType notificationType, string attachedData) : this(Guid.Empty,
            Guid.Empty, string.Empty, string.Empty, body, timestamp, Guid.Empty, notificationType, attachedData, string.Empty)
        {
        }

        public AndroidNotificationMessage(Guid senderId, Guid subjectId, string senderName, string subjectName,
            string body, DateTime timestamp, Guid serverId, NotificationType notificationType, string attachedData, string userName)
        {
            SenderId = senderId;
            SubjectId = subjectId;
            SenderName = senderName;
            SubjectName = subjectName;
            Timestamp = timestamp;
            Body = body;
            UserName = userName;
            IsViewed = false;
            ServerId = serverId;
            _notificationType = notificationType;
            _attachedData = attachedData;
        }

        public virtual bool IsEmpty => false;
        public Guid SenderId { get; }
        public Guid SubjectId { get; }
        public string Body { get; }
        public string UserName { get; }
        public string SenderName { get; }
        public string SubjectName { get; }
        public DateTime Timestamp { get; }
        public bool IsViewed { get; set; }
        public Guid ServerId { get; set; }
        public NotificationType NotificationType => _notificationType;
        public string AttachedData => _attachedData;

        #region IEquatable

        bool IEquatable<INotificationMessage>.Equals(INotificationMessage other)
        {
            // A null-object message never equals a real message, even if its fields would match.
            if (other is NullNotificationMessage)
                return false;

            if (other == null)
                return false;

            // DateTime.Equals compares ticks only, so two timestamps with the same ticks but
            // different Kind still count as equal.
            return (IsEmpty == other.IsEmpty)
                   && SenderId.Equals(other.SenderId)
                   && SubjectId.Equals(other.SubjectId)
                   && Body.Equals(other.Body)
                   && SenderName.Equals(other.SenderName)
                   && SubjectName.Equals(other.SubjectName)
                   && Timestamp.Equals(other.Timestamp);
        }
        
        #endregion
    }
}
