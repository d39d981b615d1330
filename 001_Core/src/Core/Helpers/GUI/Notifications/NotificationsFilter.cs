/*
 * Combines a camera filter, a system filter and a time filter on notification messages into one
 * filter for a notification list. The constructor builds the three filters, and every method then
 * visits them in the order camera, system, time. Initialize seeds the filters from the full
 * notification set, Reinitialize refreshes them from a new set, and AddNewItemToFilter feeds
 * single new arrivals. IsMatchForFilters decides whether a notification passes, and
 * GetFilterContextMenuItems turns the filters' current state into menu entries.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.Localization;
using Core.Helpers.PushNotification;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Notifications
{
    internal class NotificationsFilter
    {
        public readonly ITreeFilter<INotificationMessage> CamerasFilter;
        public readonly ITreeFilter<INotificationMessage> SystemFilter;
        public readonly IFilter<INotificationMessage> TimeFilter;
        /// <summary>
        /// Holds the same objects as the public fields, so state changed through a field is what
        /// these loops see.
        /// </summary>
        private readonly List<IFilter<INotificationMessage>> _filters = new List<IFilter<INotificationMessage>>();

        public NotificationsFilter()
        {
            CamerasFilter = new NotificationFilterByCamera();
            SystemFilter  = new NotificationFilterBySystem();
            TimeFilter    = new NotificationFilterByTime();

            // The explicit casts require the tree filter objects to also implement IFilter, or
            // construction fails here.
            _filters.Add((IFilter<INotificationMessage>)CamerasFilter);
            _filters.Add((IFilter<INotificationMessage>)SystemFilter);
            _filters.Add(TimeFilter);
        }

        public void AddNewItemToFilter(INotificationMessage notification)
        {
            foreach (var filter in _filters)
                filter.AddNewItemToFilter(notification);
        }

        public void Initialize(IEnumerable<INotificationMessage> allNotifications)
        {
            foreach (var filter in _filters)
            {
                filter.Initialize(allNotifications);
            }
        }

        public void Reinitialize(IEnumerable<INotificationMessage> allNotifications)
        {
            foreach (var filter in _filters)
            {
                filter.ActualizeFilter(allNotifications);
            }
        }

        /// <summary>
        /// A notification passes only if every filter matches. The loop stops at the first filter
        /// that rejects it, so later filters are not asked.
        /// </summary>
        public bool IsMatchForFilters(INotificationMessage notification)
        {
            foreach (var filter in _filters)
            {
                if (!filter.IsMatch(notification))
                    return false;
            }

            return true;
        }

        public void ClearFilters()
        {
            foreach (var filter in _filters)
            {
                filter.ResetFilter();
            }
        }

        /// <summary>
        /// Returns true as soon as one filter reports itself active, for example when only a time
        /// range is set.
        /// </summary>
        public bool GetIsAnyFilterActive()
        {
            foreach (var filter in _filters)
            {
                if (filter.IsFilterActive())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// isAnyFilterActive comes from the caller and is not recomputed here; it only decides
        /// whether the reset entry is added.
        /// </summary>
        public List<FilterContextMenuItem> GetFilterContextMenuItems(bool isAnyFilterActive, IEnumerable<INotificationMessage> allNotifications)
        {
            var sendersIds = allNotifications.Select(a => a.SenderId).Distinct();
            var res        = new List<FilterContextMenuItem>();
            // The systems entry appears only when there is more than one distinct SenderId. With
            // two senders the menu gets three or four items, and with one sender it gets two or
            // three. Count runs the Distinct query over allNotifications.
            if (sendersIds.Count() > 1)
            {
                // Each redirecting entry shows its filter's current text as subtext, and that
                // subtext is highlighted while the filter is active.
                var camerasFilter = new FilterContextMenuItem
                {
                    Text    = LocalizationResource.Systems,
                    Icon    = ImageSource.FromFile("icon_home18px"),
                    IsRedirecting = true,
                    ContextMenuAction = FilterContextMenuAction.FilterServers,
                    SubText = SystemFilter.GetFilterText(),
                    IsSubTextActive = SystemFilter.IsFilterActive()
                };
                res.Add(camerasFilter);
            }
            
            var systemsFilter = new FilterContextMenuItem
            {
                Text    = LocalizationResource.MenuCamerasTitle,
                Icon    = ImageSource.FromFile("icon_camera18px"),
                IsRedirecting = true,
                ContextMenuAction = FilterContextMenuAction.FilterCameras,
                SubText = CamerasFilter.GetFilterText(),
                IsSubTextActive = CamerasFilter.IsFilterActive()
            };
            res.Add(systemsFilter);

            var timeFilter = new FilterContextMenuItem
            {
                Text    = LocalizationResource.Time,
                Icon    = ImageSource.FromFile("icon_calendar18px"),
                IsRedirecting = true,
                ContextMenuAction = FilterContextMenuAction.FilterTime,
                SubText = TimeFilter.GetFilterText(),
                IsSubTextActive = TimeFilter.IsFilterActive()
            };
            res.Add(timeFilter);

            // The reset entry does not redirect. It shows help text instead of filter state and
            // maps to the Clear action.
            if (isAnyFilterActive)
            {
                var resetFilter = new FilterContextMenuItem
                {
                    Text    = LocalizationResource.FilterReset,
                    Icon    = ImageSource.FromFile("icon_close18px"),
                    IsRedirecting = false,
                    ContextMenuAction = FilterContextMenuAction.Clear,
                    SubText = LocalizationResource.ResetFilterHelp
                };
                res.Add(resetFilter);
            }

            return res;
        }
    }
}
