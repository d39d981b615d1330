/*
 * List item for one push notification. It holds the text, time, server and initiator, and places
 * itself in the Today, Yesterday or Earlier section of the log.
 */
using Brirarel.Interfaces;
using Brirarel.UIControls.ViewHolders;
using System;

namespace Brirarel.Models
{
    public class PushNotificationModel : ISectionedRecyclerViewItem
    {
        public Guid InitiatorId { get; set; } = Guid.Empty;
        public Guid ServerId { get; set; } = Guid.Empty;

        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Sets only the timestamp and leaves the text and names null.
        /// </summary>
        public PushNotificationModel(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public PushNotificationModel(string notificationMessage, DateTime timestamp, string serverName, string initiatorName)
        {
            NotificationMessage = notificationMessage;
            Timestamp = timestamp;
            ServerName = serverName;
            InitiatorName = initiatorName;
        }

        public string NotificationMessage { get; set; }
        public DateTime Timestamp { get; set; }
        public string ServerName { get; set; }
        public string InitiatorName { get; set; }

        public int ItemType => PushNotificationViewHolder.Type;
        /// <summary>
        /// Recomputed against the current local date on every read, so an item moves from Today to
        /// Yesterday after midnight.
        /// </summary>
        public TimePeriod TimePeriod
        {
            get
            {
                DateTime now = DateTime.Now;
                if (Timestamp.Day == now.Day && Timestamp.Month == now.Month && Timestamp.Year == now.Year)
                {
                    return TimePeriod.Today;
                }
                // Example: just after midnight, a notification from a few minutes earlier counts
                // as Yesterday. A timestamp dated after today falls through to Earlier.
                if (Timestamp.Date == now.Date.AddDays(-1))
                {
                    return TimePeriod.Yesterday;
                }

                return TimePeriod.Earlier;
            }
        }
    }
}
