/*
 * Wraps one notification message for display by copying its subject id and name, sender, body and
 * timestamp into properties at construction. The display values have private setters that raise
 * change notification through the base class. The original message stays available to callers that
 * need more fields.
 */
using System;
using Core.Helpers.PushNotification;
using Prism.Navigation;

namespace Core.Helpers.GUI.Notifications
{
	public class NotificationVm : BaseViewModel
	{
		public NotificationVm(INotificationMessage notificationMessage)
		{
			NotificationMessage = notificationMessage;

			ChannelId = notificationMessage.SubjectId;
			Timestamp = notificationMessage.Timestamp;
			ChannelName = notificationMessage.SubjectName;
			SenderName = notificationMessage.SenderName;
			Message = notificationMessage.Body;
		}

		public INotificationMessage NotificationMessage { get;  }
		/// <summary>
		/// Taken from SubjectId; unlike the other values it is a plain get-only property with no
		/// change notification.
		/// </summary>
		public Guid ChannelId { get; }
		public DateTime Timestamp { get => NotifyPropertyGet(() => Timestamp);
			private set => NotifyPropertySet(() => Timestamp, value); }
		public string ChannelName { get => NotifyPropertyGet(() => ChannelName);
			private set => NotifyPropertySet(() => ChannelName, value); }
		public string Message { get => NotifyPropertyGet(() => Message);
			private set => NotifyPropertySet(() => Message, value); }
		public string SenderName { get => NotifyPropertyGet(() => SenderName);
			private set => NotifyPropertySet(() => SenderName, value); }
		
	}
}
