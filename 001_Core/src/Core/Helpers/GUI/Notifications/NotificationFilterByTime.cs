/*
 * Limits notifications to a time window with an optional start and an optional end, each of which
 * may be left open. It has no tree and does not depend on which notifications exist, so the
 * item-tracking methods do nothing. The window changes only through SetNewTimeFilter and
 * ResetFilter.
 */
using System;
using System.Collections.Generic;
using Core.Helpers.Localization;
using Core.Helpers.PushNotification;

namespace Core.Helpers.GUI.Notifications
{
    internal class NotificationFilterByTime : IFilter<INotificationMessage>
    {
        private DateTime? _dateTimeFilterEnd;
        private DateTime? _dateTimeFilterStart;

        public DateTime? DateTimeFilterEnd => _dateTimeFilterEnd;

        public DateTime? DateTimeFilterStart => _dateTimeFilterStart;

        public bool IsMatch(INotificationMessage entity)
        {
            // Both bounds are inclusive and compared in UTC. For example, with a start of 10:00
            // and an end of 12:00, a timestamp of 12:00 matches and 12:01 does not.
            var isMatch = !_dateTimeFilterEnd.HasValue || !(entity.Timestamp.ToUniversalTime() > _dateTimeFilterEnd.Value.ToUniversalTime());

            if (_dateTimeFilterStart.HasValue)
            {
                if (entity.Timestamp.ToUniversalTime() < _dateTimeFilterStart.Value.ToUniversalTime())
                {
                    isMatch = false;
                }
            }

            return isMatch;
        }

        /// <summary>
        /// The window does not depend on the current notifications, so there is nothing to seed or
        /// prune here or in the next two methods.
        /// </summary>
        public void Initialize(IEnumerable<INotificationMessage> items)
        {

        }

        public void ActualizeFilter(IEnumerable<INotificationMessage> items)
        {

        }

        public void AddNewItemToFilter(INotificationMessage entity)
        {

        }

        public void ResetFilter()
        {
            _dateTimeFilterEnd = null;
            _dateTimeFilterStart = null;
        }

        public bool IsFilterActive()
        {
            return _dateTimeFilterEnd.HasValue || _dateTimeFilterStart.HasValue;
        }

        public string GetFilterText()
        {
            var filterText = LocalizationResource.FilterTimeAll;
            // A missing side is shown as the "not set" text. Each set side uses the short "g" date
            // and time pattern of the current culture.
            if (_dateTimeFilterEnd.HasValue || _dateTimeFilterStart.HasValue)
            {
                var startTime = LocalizationResource.FilterNotSet;
                if (_dateTimeFilterStart.HasValue)
                {
                    startTime = _dateTimeFilterStart.Value.ToString("g");
                }

                var endTime = LocalizationResource.FilterNotSet;
                if (_dateTimeFilterEnd.HasValue)
                {
                    endTime = _dateTimeFilterEnd.Value.ToString("g");
                }

                filterText = startTime + " - " + endTime;
            }

            return filterText;
        }

        /// <summary>
        /// Either bound may be null to leave that side open. No ordering is checked, so a start
        /// after the end lets no notification match.
        /// </summary>
        public void SetNewTimeFilter(DateTime? startTime, DateTime? endTime)
        {
            _dateTimeFilterStart = startTime;
            _dateTimeFilterEnd = endTime;
        }
    }
}
