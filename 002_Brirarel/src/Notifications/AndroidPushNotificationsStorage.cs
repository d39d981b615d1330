using System.Collections.Generic;
using Core;
using Core.Helpers.PushNotification;
using Brirarel.Models;

namespace Brirarel.Notifications
{
    /// <summary>
    /// Adapts the PushLogModel singleton to the push-notification storage interface, so all three
    /// operations read or change the state held by PushLogModel.Instance.
    /// </summary>
    class AndroidPushNotificationsStorage : IPushNotificationsStorage
    {
        public IEnumerable<INotificationMessage> GetAll()
        {
            return PushLogModel.Instance.Messages;
        }

        public void RemoveMessage(INotificationMessage message)
        {
            // A message that is not in the list gives -1, and the call then changes nothing.
            int indexMessage = PushLogModel.Instance.Messages.IndexOf(message);
            if (indexMessage > -1)
                PushLogModel.Instance.RemoveMessage(indexMessage);
        }

        public void ClearAll()
        {
            PushLogModel.Instance.Clear();
        }
    }
}
