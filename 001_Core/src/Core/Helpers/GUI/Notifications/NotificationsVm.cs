/*
 * Holds the view model for a list of received push notifications, which the user can filter, clear
 * and open in the archive. Notifications come from the push notification service, are wrapped in
 * NotificationVm items and are shown only if they pass the shared NotificationsFilter. Initialize
 * loads them and subscribes to new arrivals, and Destroy unsubscribes. Each time navigation lands
 * on this page, the list is rebuilt from the service through the filter, so filter pages opened
 * from the action sheet take effect on return.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Services;
using Prism.Navigation;
using static SharedLogic;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Notifications
{
    internal class NotificationsVm : BaseViewModel, IInitialize, IDestructible, INavigatedAware
    {
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly ICustomDialogService _customDialogService;
        /// <summary>
        /// Holds the camera, system and time filter state for the life of this view model; every
        /// list rebuild and every incoming notification is checked against it.
        /// </summary>
        private readonly NotificationsFilter _notificationsFilter = new NotificationsFilter();
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;
        private readonly IPushNotificationsService _pushNotificationsService;

        public NotificationsVm(IPushNotificationsService pushNotificationsService,
            IConnectionServerManager connectionServerManager, ICustomDialogService customDialogService,
            ILogger logger, INavigationService navigationService)
        {
            _pushNotificationsService = pushNotificationsService;
            _connectionServerManager = connectionServerManager;
            _customDialogService = customDialogService;
            _logger = logger;
            _navigationService = navigationService;
            Notifications = new ObservableCollection<NotificationVm>();
            OpenArchiveCommand = new Command(OpenArchive);
            RemoveNotificationCommand = new Command(RemoveNotification);
            RemoveAllNotificationsCommand = new Command(RemoveAll);
            ShowFiltersCommand = new Command(ShowFilters);
        }

        public ICommand OpenArchiveCommand { get; }
        public ICommand RemoveNotificationCommand { get; }
        public ICommand RemoveAllNotificationsCommand { get; }
        public ICommand ShowFiltersCommand { get; }

        public ObservableCollection<NotificationVm> Notifications
        {
            get => NotifyPropertyGet(() => Notifications);
            private set => NotifyPropertySet(() => Notifications, value);
        }

        public bool IsAnyNotification
        {
            get => NotifyPropertyGet(() => IsAnyNotification);
            private set => NotifyPropertySet(() => IsAnyNotification, value);
        }

        public bool IsAnyFilterActive
        {
            get => NotifyPropertyGet(() => IsAnyFilterActive);
            private set => NotifyPropertySet(() => IsAnyFilterActive, value);
        }
        
        /// <summary>
        /// Unsubscribing here ends the service's reference to this view model through the handler,
        /// so a destroyed page stops receiving inserts.
        /// </summary>
        public void Destroy()
        {
            _pushNotificationsService.NotificationReceived -= OnNotificationReceived;
        }

        public void Initialize(INavigationParameters parameters)
        {
            var allNotifications = _pushNotificationsService.GetAllNotifications();
            // This first list is not filtered; because Prism calls Initialize before
            // OnNavigatedTo, UpdateNotifications replaces it right away with the filtered list.
            Notifications = allNotifications.Select(n => new NotificationVm(n)).ToObservableCollection();
            // The filter is seeded with every notification, not only the shown ones, so it can
            // offer all cameras and servers as choices.
            _notificationsFilter.Initialize(allNotifications);
            IsAnyNotification = Notifications.Count > 0;
            _pushNotificationsService.NotificationReceived += OnNotificationReceived;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            UpdateNotifications();
        }

        /// <summary>
        /// The method is async void because it is a command handler, so every exception is caught
        /// and logged here rather than passed to a caller.
        /// </summary>
        private async void ShowFilters()
        {
            try
            {
                var allNotifications = _pushNotificationsService.GetAllNotifications();

                // IsAnyFilterActive is passed in so the menu can be built to match whether a
                // filter is set.
                var items = _notificationsFilter.GetFilterContextMenuItems(IsAnyFilterActive, allNotifications);
                var item = await _customDialogService.ShowActionSheetDialogAsync(items);
                // A null result means the sheet was dismissed with no choice.
                if (item != null)
                {
                    await ExecuteMenuActionAsync((FilterContextMenuItem) item);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AAAF4D67-5F6F-4388-A25C-C587591EF267", "Couldn't show chat menu or select action");
            }
        }

        private async Task ExecuteMenuActionAsync(FilterContextMenuItem item)
        {
            var notifications = _pushNotificationsService.GetAllNotifications();
            // The two tree filter pages get the live filter object, a key naming which filter it
            // is, and the full notification list. The time page gets only the time filter. Clear
            // is the only case applied on this page at once.
            switch (item.ContextMenuAction)
            {
                case FilterContextMenuAction.FilterCameras:
                    var cameraParams = new NavigationParameters
                    {
                        {"TreeFilter", _notificationsFilter.CamerasFilter},
                        {"_filterType", FilterContextMenuAction.FilterCameras},
                        {"AllItems", notifications}
                    };
                    await _navigationService.NavigateAsync(nameof(NotificationTreeFilter), cameraParams);
                    break;
                case FilterContextMenuAction.FilterServers:
                    var systemParams = new NavigationParameters
                    {
                        {"TreeFilter", _notificationsFilter.SystemFilter},
                        {"_filterType", FilterContextMenuAction.FilterServers},
                        {"AllItems", notifications}
                    };
                    await _navigationService.NavigateAsync(nameof(NotificationTreeFilter), systemParams);
                    break;
                case FilterContextMenuAction.FilterTime:
                    var timeParams = new NavigationParameters {{"TimeFilter", _notificationsFilter.TimeFilter}};
                    await _navigationService.NavigateAsync(nameof(NotificationFilterTime), timeParams);
                    break;
                case FilterContextMenuAction.Clear:
                    ClearFilters();
                    break;
            }
        }

        private void ClearFilters()
        {
            // Resetting the filter alone would leave the old filtered list on screen, so the list
            // is rebuilt afterward.
            _notificationsFilter.ClearFilters();
            UpdateNotifications();
        }

        private async void RemoveAll(object obj)
        {
            try
            {
                // If the user declines, nothing is removed from the list or the service.
                var result = await _customDialogService.ShowConfirmAsync(LocalizationResource.ClearAllNotification);
                if (!result)
                {
                    return;
                }

                // The screen list and the service store are both emptied. ClearFilters then resets
                // the filter and rebuilds from the now-empty service.
                Notifications.Clear();
                _pushNotificationsService.ClearAll();
                YandexMetricaReporter.ReportEvent("Удалил все уведомления из журнала", null);
                ClearFilters();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "a96cd83b-2597-4ba4-a0d3-e94138973401", "error clear all notifications");
            }
        }

        private void RemoveNotification(object obj)
        {
            // The command parameter is expected to be the tapped NotificationVm; any other value
            // is ignored.
            if (!(obj is NotificationVm notification))
            {
                return;
            }

            Notifications.Remove(notification);
            _pushNotificationsService.RemoveMessage(notification.NotificationMessage);
            var allNotifications = _pushNotificationsService.GetAllNotifications();
            // The filter is rebuilt from what the service still holds, so options that only the
            // removed item supplied can drop out. The list itself is not rebuilt, because only the
            // one item was removed.
            _notificationsFilter.Reinitialize(allNotifications);
            CheckActiveFiltersAndNotificationsCount();
        }

        private void OpenArchive(object obj)
        {
            if (!(obj is NotificationVm notification))
            {
                return;
            }

            _connectionServerManager.OpenArchiveInFullScreen(notification.NotificationMessage.SenderId,
                notification.ChannelId,
                notification.Timestamp);
            YandexMetricaReporter.ReportEvent("Перешел в архив из журнала уведомлений", null);
        }

        /// <summary>
        /// Whether the new item matches is judged against the filter as it stood before the item
        /// arrived; only then is the item added to the filter's known values.
        /// </summary>
        private void OnNotificationReceived(object sender, INotificationMessage notification)
        {
            if (_notificationsFilter.IsMatchForFilters(notification))
            {
                var notificationVm = new NotificationVm(notification);
                // Inserting at index 0 puts the newest notification first.
                Notifications.Insert(0, notificationVm);
                IsAnyNotification = true;
            }

            // This runs even for items hidden by the filter, so they can still appear as filter
            // choices.
            _notificationsFilter.AddNewItemToFilter(notification);
        }

        private void UpdateNotifications()
        {
            var allMessages = _pushNotificationsService.GetAllNotifications();
            // Assigning a new collection, not editing the old one, raises one property change for
            // the whole list.
            Notifications = allMessages.Where(n => _notificationsFilter.IsMatchForFilters(n)).Select(n => new NotificationVm(n)).ToObservableCollection();
            CheckActiveFiltersAndNotificationsCount();
        }

        private void CheckActiveFiltersAndNotificationsCount()
        {
            IsAnyFilterActive = _notificationsFilter.GetIsAnyFilterActive();
            // While a filter is active this stays true even with nothing shown; for example, 0
            // matching items with a camera filter set gives true, and 0 items with no filter gives
            // false.
            IsAnyNotification = Notifications.Count > 0 || IsAnyFilterActive;
        }
    }
}
