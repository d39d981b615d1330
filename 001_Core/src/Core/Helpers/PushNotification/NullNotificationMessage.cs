/*
 * Provides an empty notification message to pass instead of null: IsEmpty is true, both ids are
 * Guid.Empty, the timestamp is DateTime.MinValue and text properties are empty strings.
 */
using System;

namespace Core.Helpers.PushNotification
{
    public class NullNotificationMessage : INotificationMessage, IEquatable<INotificationMessage>
    {
        public bool IsEmpty => true;

        public Guid SenderId => Guid.Empty;
        public Guid SubjectId => Guid.Empty;

        public DateTime Timestamp => DateTime.MinValue;

        public string SenderName => string.Empty;
        public string SubjectName => string.Empty;
        public string Body => string.Empty;

        /// <summary>
        /// Имя пользователя Brirarel
        /// </summary>
        public string UserName => string.Empty;
        /// <summary>
        /// Reads always give false and assignments are discarded, so this message can never become
        /// viewed.
        /// </summary>
        public bool IsViewed { get => false; set { } }
        public NotificationType NotificationType { get; }
        public string AttachedData { get; }

        /// <summary>
        /// Explicit implementation: any two instances of this type are equal, while any other
        /// message type, or null, is not.
        /// </summary>
        bool IEquatable<INotificationMessage>.Equals(INotificationMessage other)
        {
            if (other is NullNotificationMessage)
                return true;
            return false;
        }
    }
}
