using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.SearchTab;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Network;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Prism.AppModel;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Core.Helpers.GUI.VideoMonitoring
{
    /// <summary>
    /// The monitoring tab: the current server's current view in the platform's multipicture view,
    /// with the views panel below it. The multipicture view also opens the cameras and archives
    /// that other screens ask the connection manager for, in fullscreen or in a cell.
    /// </summary>
    public class VideoMonitoringVm : BaseViewModel, IPageLifecycleAware, IDestructible
    {
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly ICurrentViewController _currentViewController;
        private readonly ICustomDialogService _dialogService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogger _logger;
        private readonly IMultipictureViewFactory _multipictureViewFactory;

        /// <summary>
        /// Between the page's Appearing and Disappearing.
        /// </summary>
        private bool _isAppearing;

        private IMultipictureNativeView _multipictureNativeView;

        public VideoMonitoringVm(IConnectionServerManager connectionServerManager,
            ICurrentViewController currentViewController,
            IViewsConfigManager viewsConfigManager,
            IMultipictureViewFactory multipictureViewFactory,
            IAppSettingsManager appSettingsManager,
            IEventAggregator eventAggregator,
            INavigationService navigationService,
            ICustomDialogService dialogService,
            ILogger logger)
        {
            _connectionServerManager = connectionServerManager;
            _currentViewController = currentViewController;
            _multipictureViewFactory = multipictureViewFactory;
            _appSettingsManager = appSettingsManager;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _logger = logger;

            ViewsSelectorVm = new ViewsSelectorVm(viewsConfigManager, currentViewController, navigationService, dialogService, logger);
            IsViewsPanelVisible = _appSettingsManager.GetSettings().IsViewsPanelVisible;

            // Nothing else answers these requests; all are unsubscribed in Destroy.
            _connectionServerManager.ConnectedServerChanged += OnConnectedServerChanged;
            _connectionServerManager.OpenCameraRequested += OnOpenCameraRequested;
            _connectionServerManager.OpenArchiveInFullScreenRequested += OnOpenArchiveInFullScreenRequested;
            _connectionServerManager.OpenCameraInCellRequested += OnOpenCameraInCellRequested;
            _currentViewController.CurrentViewChanged += OnCurrentViewChanged;
            _appSettingsManager.VideoSettingsChanged += OnVideoSettingsChanged;
            _eventAggregator.GetEvent<MainTabbedPageTabSelectedEvent>().Subscribe(OnTabSelectedAgain);

            ShowCurrentServer();
        }

        public ViewsSelectorVm ViewsSelectorVm { get; }

        /// <summary>
        /// The Forms view of the platform's multipicture view; null without a server or views.
        /// </summary>
        public View MultipictureView
        {
            get => NotifyPropertyGet(() => MultipictureView);
            private set => NotifyPropertySet(() => MultipictureView, value);
        }

        /// <summary>
        /// Kept as the app setting IsViewsPanelVisible.
        /// </summary>
        public bool IsViewsPanelVisible
        {
            get => NotifyPropertyGet(() => IsViewsPanelVisible);
            private set => NotifyPropertySet(() => IsViewsPanelVisible, value);
        }

        public void OnAppearing()
        {
            _isAppearing = true;
            RunOnMultipictureView(view => view.OnAppearing(), "5D0E8B73-2A91-4F6C-B3E8-C47A1F92D605", "fail resume multipicture");
        }

        public void OnDisappearing()
        {
            _isAppearing = false;
            RunOnMultipictureView(view => view.OnDisappearing(), "A07F3C58-E9B2-4D14-8A6F-2B95D0C71E43", "fail pause multipicture");
        }

        public void Destroy()
        {
            _connectionServerManager.ConnectedServerChanged -= OnConnectedServerChanged;
            _connectionServerManager.OpenCameraRequested -= OnOpenCameraRequested;
            _connectionServerManager.OpenArchiveInFullScreenRequested -= OnOpenArchiveInFullScreenRequested;
            _connectionServerManager.OpenCameraInCellRequested -= OnOpenCameraInCellRequested;
            _currentViewController.CurrentViewChanged -= OnCurrentViewChanged;
            _appSettingsManager.VideoSettingsChanged -= OnVideoSettingsChanged;
            _eventAggregator.GetEvent<MainTabbedPageTabSelectedEvent>().Unsubscribe(OnTabSelectedAgain);
            ViewsSelectorVm.Destroy();

            if (_multipictureNativeView != null)
            {
                _multipictureNativeView.ChangeCameraForPositionRequested -= OnChangeCameraForPositionRequested;
            }
        }

        private void ShowCurrentServer()
        {
            try
            {
                ViewsSelectorVm.Reload();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "2B6E9D40-C835-4A1F-97E2-F0A4D6185C3B", "fail fill views panel");
            }

            var server = _connectionServerManager.CurrentServer;
            CreateMultipictureView(server?.Views.Any() == true ? _currentViewController.CurrentView : null);
        }

        /// <summary>
        /// The factory picks the kind of view (grid or scrolling list) for the given view. The old
        /// multipicture view is paused first; its renderer releases it once it leaves the page.
        /// </summary>
        private void CreateMultipictureView(GridView view)
        {
            try
            {
                if (_multipictureNativeView != null)
                {
                    _multipictureNativeView.ChangeCameraForPositionRequested -= OnChangeCameraForPositionRequested;
                    if (_isAppearing)
                    {
                        _multipictureNativeView.OnDisappearing();
                    }
                }

                _multipictureNativeView = null;
                MultipictureView = null;

                var server = _connectionServerManager.CurrentServer;
                if (server == null || view == null)
                {
                    return;
                }

                _multipictureNativeView = _multipictureViewFactory.CreateMultipictureView(server, view.ViewId);
                _multipictureNativeView.ChangeCameraForPositionRequested += OnChangeCameraForPositionRequested;
                MultipictureView = _multipictureNativeView.CreateFormsView();

                // Normally the page's Appearing starts it; a view made while the page is shown
                // starts at once.
                if (_isAppearing)
                {
                    _multipictureNativeView.OnAppearing();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "F3A81C29-6B04-4E7D-8D5A-1C9E72B0F46D", "fail create multipicture view");
            }
        }

        private void OnConnectedServerChanged(object sender, IServer server)
        {
            MainThread.BeginInvokeOnMainThread(ShowCurrentServer);
        }

        /// <summary>
        /// A view the multipicture view cannot show (a grid after the list, or the other way round)
        /// gets a new multipicture view.
        /// </summary>
        private void OnCurrentViewChanged(GridView view)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (view == null)
                {
                    return;
                }

                if (_multipictureNativeView == null || !_multipictureNativeView.CanDisplayView(view))
                {
                    CreateMultipictureView(view);
                    return;
                }

                RunOnMultipictureView(nativeView => nativeView.ChangeView(view), "8C4B1E95-D720-4A63-B0F9-6E3D2A17C845", "fail change view");
            });
        }

        /// <summary>
        /// The multipicture view reads the frame rate when it is made, so a saved change takes a
        /// new one.
        /// </summary>
        private void OnVideoSettingsChanged(object sender, EventArgs e)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var server = _connectionServerManager.CurrentServer;
                CreateMultipictureView(server?.Views.Any() == true ? _currentViewController.CurrentView : null);
            });
        }

        private void OnOpenCameraRequested(object sender, Guid cameraId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
                RunOnMultipictureView(view => view.OpenChannelInFullScreen(cameraId), "1E7C0A36-94D8-4B25-A3F1-D85B26E0C974", "fail open camera in fullscreen"));
        }

        /// <summary>
        /// A server id that is not in the storage (e.g. a notification of a removed server) gets a
        /// message instead of the archive.
        /// </summary>
        private void OnOpenArchiveInFullScreenRequested(object sender, (Guid serverId, Guid channelId, DateTime timestamp) request)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    _multipictureNativeView?.OpenArchiveInFullScreen(request.serverId, request.channelId, request.timestamp);
                }
                catch (KeyNotFoundException)
                {
                    await _dialogService.ShowMessageAsync(MessageDialogType.Error, LocalizationResource.ServerNotFound);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "7A2D5F18-3C6E-4B90-A4D7-9E1B0C53F862", "fail open archive in fullscreen");
                }
            });
        }

        private void OnOpenCameraInCellRequested(object sender, (Guid cameraId, int cellIndex) request)
        {
            MainThread.BeginInvokeOnMainThread(() =>
                RunOnMultipictureView(view => view.OpenChannelInCell(request.cameraId, request.cellIndex), "D94E2B07-61A3-4F8C-9E5D-03B7C8A1F256", "fail open camera in cell"));
        }

        /// <summary>
        /// The camera for the cell is chosen on the search tab, which comes back through
        /// OpenCameraInCell.
        /// </summary>
        private void OnChangeCameraForPositionRequested(object sender, (int cellIndex, Guid cameraId) request)
        {
            _eventAggregator.GetEvent<CameraForCellRequestedEvent>().Publish((request.cellIndex, request.cameraId));
        }

        /// <summary>
        /// Tapping the monitoring tab while it is shown hides or shows the views panel.
        /// </summary>
        private void OnTabSelectedAgain(NavigationTabs tab)
        {
            if (tab != NavigationTabs.MonitoringTab)
            {
                return;
            }

            try
            {
                IsViewsPanelVisible = !IsViewsPanelVisible;

                var settings = _appSettingsManager.GetSettings();
                settings.IsViewsPanelVisible = IsViewsPanelVisible;
                _appSettingsManager.SaveSettings(settings);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "4F81A6D3-0E27-4C95-B6A8-D2C3E5907B1F", "fail save views panel visibility");
            }
        }

        private void RunOnMultipictureView(Action<IMultipictureNativeView> action, string errorId, string errorText)
        {
            try
            {
                if (_multipictureNativeView != null)
                {
                    action(_multipictureNativeView);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, errorId, errorText);
            }
        }
    }
}
