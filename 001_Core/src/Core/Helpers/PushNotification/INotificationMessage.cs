/*
 * Push message data: sender, subject, time, body, user, type and attached data. It also carries an
 * emptiness flag and a settable viewed flag, and messages compare through IEquatable.
 */
using System;

namespace Core.Helpers.PushNotification {
  public interface INotificationMessage : IEquatable<INotificationMessage> {
    Guid SenderId { get; }
    string SenderName { get; }
    Guid SubjectId { get; }
    string SubjectName { get; }
    DateTime Timestamp { get; }
    string Body { get; }
    string UserName { get; }
    bool IsEmpty { get; }
    bool IsViewed { get; set; }
    NotificationType NotificationType { get; }
    string AttachedData { get; }
  }
}
