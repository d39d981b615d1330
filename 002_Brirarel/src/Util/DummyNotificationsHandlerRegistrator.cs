/*
 * Satisfies INotificationHandlersRegistrator with empty methods, so handlers passed in are neither
 * stored nor called.
 */
using Core.Helpers.Util;

namespace Brirarel.Util
{
    internal class DummyNotificationsHandlerRegistrator : INotificationHandlersRegistrator
    {
        public void RegisterCurrentNotificationsHandler(INotificationHandler notificationHandler)
        {
        }

        public void UnregisterCurrentNotificationsHandler(INotificationHandler notificationHandler)
        {
        }
    }
}
