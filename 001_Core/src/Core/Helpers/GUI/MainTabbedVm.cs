/*
 * Drives a tabbed main page: it tracks the selected tab position, reports each tab selection to
 * Yandex Metrica, and owns a smart assistant chat that is rebuilt for each connected server.
 * InitializeAsync may restore the last server and chat visibility from saved instance state. It
 * then builds the assistant stack (network proxy, assistant, message storage, chat view model) and
 * subscribes to server changes and notifications. Every server change tears that stack down and
 * builds it again. The chat view model's own InitializeAsync runs lazily on the first show after a
 * rebuild, gated by _needReInitializeAssistant. Destroy disposes the stack and removes the
 * server-change, notification and tab-change subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.Helpers.AppEnvironment;
using Core.Helpers.GUI.Views;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.SmartAssistant;
using Core.Helpers.SmartAssistant.Chat;
using Core.Helpers.SmartAssistant.Communication;
using Core.Helpers.SmartAssistant.Communication.NetworkLayer;
using Core.Helpers.SmartAssistant.MessagesStorage;
using Core.Helpers.SmartAssistant.Services;
using Core.Helpers.SmartAssistant.SpeechKit;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Core.Helpers.Util.AppInstanceState;
using Prism.AppModel;
using Prism.Events;
using Prism.Navigation;
using static SharedLogic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Core.Helpers.GUI
{
    public class MainTabbedVm : BaseViewModel, IDestructible, IInitializeAsync, IApplicationLifecycleAware, IInstanceStateSaveAware,
        INotificationHandler
    {
        /// <summary>
        /// OnSaveInstanceState writes these two keys and InitializeAsync reads them back, so both
        /// sides must use the same names.
        /// </summary>
        private const string CurrentConnectionServerSavedIdParamName = "CurrentConnectionServer";
        private const string SmartAssistantOpeningStateParamName = "SmartAssistantOpeningState";

        private readonly IAppSettingsManager _appSettingsManager;
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly ICustomDialogService _dialogService;
        private readonly IEnvironmentService _environmentService;
        private readonly IFacePhotoService _facePhotoService;
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;
        private readonly IPushNotificationsService _pushNotificationsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly INotificationHandlersRegistrator _notificationHandlersRegistrator;
        private readonly ICurrentViewController _currentViewController;
        private readonly IServersStorage _serversStorage;
        private readonly ISpeechServicesFactory _speechServicesFactory;
        private readonly ISqLite _sqLite;

        /// <summary>
        /// Maps each tab to its page position; Notifications is position 2 and Settings is 3,
        /// whatever the order of the entries here. NavigateTo throws KeyNotFoundException for a tab
        /// missing from this map, and SendYandexMetricaReport assumes the same positions.
        /// </summary>
        private readonly Dictionary<NavigationTabs, int> _tabToPositionMap = new Dictionary<NavigationTabs, int>
        {
            {NavigationTabs.MonitoringTab, 0},
            {NavigationTabs.ChannelsTab, 1},
            {NavigationTabs.SettingsTab, 3},
            {NavigationTabs.NotificationsTab, 2}
        };

        /// <summary>
        /// The assistant stack fields are null until the first InitializeSmartAssistant;
        /// DisposeOldSmartAssistant releases them before each rebuild.
        /// </summary>
        private IterativeMessageStorage _messageStorage;
        /// <summary>
        /// True while SmartAssistantChatVm has been rebuilt but not yet initialized.
        /// ShowSmartAssistantChat clears it on the first show, and a server change or
        /// InitializeAsync sets it again.
        /// </summary>
        private bool _needReInitializeAssistant = true;
        private SmartAssistant.Communication.SmartAssistant _smartAssistant;
        private SignalRSmartAssistantNetworkProxy _smartAssistantNetworkProxy;

        public MainTabbedVm(IConnectionServerManager connectionServerManager,
            ISpeechServicesFactory speechServicesFactory,
            IServersStorage serversStorage,
            IFacePhotoService facePhotoService,
            ISqLite sqLite,
            IAppSettingsManager appSettingsManager,
            ILogger logger,
            ICustomDialogService dialogService,
            INavigationService navigationService,
            IEnvironmentService environmentService,
            IPushNotificationsService pushNotificationsService,
            IEventAggregator eventAggregator,
            INotificationHandlersRegistrator notificationHandlersRegistrator,
            ICurrentViewController currentViewController)
        {
            _connectionServerManager = connectionServerManager;
            _speechServicesFactory = speechServicesFactory;
            _serversStorage = serversStorage;
            _facePhotoService = facePhotoService;
            _dialogService = dialogService;
            _environmentService = environmentService;
            _pushNotificationsService = pushNotificationsService;
            _eventAggregator = eventAggregator;
            _notificationHandlersRegistrator = notificationHandlersRegistrator;
            _currentViewController = currentViewController;
            _navigationService = navigationService;
            _logger = logger;
            _appSettingsManager = appSettingsManager;
            _sqLite = sqLite;

            ShowSmartAssistantChatCommand = new Command(ShowSmartAssistantChat);

            SelectTabCommand = new Command(SelectTab);

            // Lets other code select a tab by position; Destroy removes this subscription.
            eventAggregator.GetEvent<SelectedTabChangedEvent>().Subscribe(ChangeSelectedIndex);
        }

        public ICommand ShowSmartAssistantChatCommand { get; }
        public ICommand SelectTabCommand { get; }

        public int SelectedTabIndex
        {
            get => NotifyPropertyGet(() => SelectedTabIndex);
            set
            {
                // The report is sent before the equality check, so assigning the current index
                // again still reports a visit, although it raises no change notification.
                SendYandexMetricaReport(value);

                if (SelectedTabIndex == value) return;

                NotifyPropertySet(() => SelectedTabIndex, value);
            }
        }

        public bool IsSmartAssistantChatVisible
        {
            get => NotifyPropertyGet(() => IsSmartAssistantChatVisible);
            set => NotifyPropertySet(() => IsSmartAssistantChatVisible, value);
        }

        public bool IsSmartAssistantChatEnabled
        {
            get => NotifyPropertyGet(() => IsSmartAssistantChatEnabled);
            set => NotifyPropertySet(() => IsSmartAssistantChatEnabled, value);
        }

        public SmartAssistantChatVm SmartAssistantChatVm
        {
            get => NotifyPropertyGet(() => SmartAssistantChatVm);
            set => NotifyPropertySet(() => SmartAssistantChatVm, value);
        }

        /// <summary>
        /// The null checks cover calls made before InitializeAsync has built a chat view model.
        /// </summary>
        public void OnResume() => SmartAssistantChatVm?.OnResume();

        public void OnSleep() => SmartAssistantChatVm?.OnSleep();

        public void Destroy()
        {
            // The stack is released first, and the three subscriptions are then undone in no
            // particular dependency order.
            DisposeOldSmartAssistant();
            _connectionServerManager.ConnectedServerChanged -= OnConnectedServerChanged;
            _notificationHandlersRegistrator.UnregisterCurrentNotificationsHandler(this);
            _eventAggregator.GetEvent<SelectedTabChangedEvent>().Unsubscribe(ChangeSelectedIndex);
        }

        /// <summary>
        /// Restores the server only if the saved id still resolves in server storage. Otherwise the
        /// current server is kept, and the saved chat visibility is ignored too, so the chat starts
        /// hidden.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            _needReInitializeAssistant = true;
            var needToShowChatOnStartup = false;

            if (parameters.ContainsKey("RestoredAppInstanceState"))
            {
                var restoredInstanceState = parameters.GetValue<IInstanceState>("RestoredAppInstanceState");

                var connectionServerId = restoredInstanceState.GetGuid(CurrentConnectionServerSavedIdParamName);
                var connectionServer = _serversStorage.GetServer(connectionServerId);

                _logger.LogInfo(
                    $"----TRY RESTORE APP INSTANCE STATE---- serverId = {connectionServerId}, server is not null = {connectionServer != null}");

                if (connectionServer != null)
                {
                    _connectionServerManager.CurrentServer = connectionServer;
                    needToShowChatOnStartup = restoredInstanceState.GetBoolean(SmartAssistantOpeningStateParamName);
                }
            }

            // InitializeSmartAssistant dereferences CurrentServer, so a server must already be
            // selected at this point, either restored above or set beforehand.
            InitializeSmartAssistant();

            if (needToShowChatOnStartup)
            {
                ShowSmartAssistantChat();
            }

            // Subscribing after the restore means that if the assignment of CurrentServer raises
            // ConnectedServerChanged synchronously, this view model does not rebuild the stack a
            // second time.
            _connectionServerManager.ConnectedServerChanged += OnConnectedServerChanged;
            _notificationHandlersRegistrator.RegisterCurrentNotificationsHandler(this);
        }

        public void OnSaveInstanceState(IInstanceState savingInstanceState)
        {
            // CurrentServer must be non-null here; the saved id is what InitializeAsync later
            // looks up in server storage.
            savingInstanceState.SetGuid(CurrentConnectionServerSavedIdParamName,
                _connectionServerManager.CurrentServer.ServersStorageId);

            savingInstanceState.SetBoolean(SmartAssistantOpeningStateParamName, IsSmartAssistantChatVisible);
        }

        public void HandleNotification(INotificationMessage message)
        {
            // A tapped push notification opens the archive for its sender and subject at the
            // notification's timestamp.
            _connectionServerManager.OpenArchiveInFullScreen(message.SenderId, message.SubjectId, message.Timestamp);
        }

        public void NavigateTo(NavigationTabs navigationTab)
        {
            SelectedTabIndex = _tabToPositionMap[navigationTab];
        }

        private void SelectTab(object o)
        {
            // The command parameter must be a boxed int, or the cast throws InvalidCastException.
            var newTabIndex = (int) o;

            // Tapping the monitoring tab while it is already selected publishes
            // MainTabbedPageTabSelectedEvent and leaves the index unchanged. Tapping any other
            // selected tab again still goes through the setter and reports analytics.
            if (SelectedTabIndex == newTabIndex && newTabIndex == 0)
            {
                _eventAggregator.GetEvent<MainTabbedPageTabSelectedEvent>().Publish(NavigationTabs.MonitoringTab);
                return;
            }

            // The assignment is queued on the UI thread, so the selection and its report happen
            // after SelectTab returns.
            MainThread.BeginInvokeOnMainThread(() => { SelectedTabIndex = newTabIndex; });
        }

        private void ChangeSelectedIndex(int obj)
        {
            SelectedTabIndex = obj;
        }

        /// <summary>
        /// Event names are keyed by position, as the position map places the tabs.
        /// Indexes outside 0 to 3 report nothing.
        /// </summary>
        private void SendYandexMetricaReport(int value)
        {
            switch (value)
            {
                case 0:
                    YandexMetricaReporter.ReportEvent("Открыл мультикартинку");
                    break;

                case 1:
                    YandexMetricaReporter.ReportEvent("Открыл поиск");
                    break;

                case 2:
                    YandexMetricaReporter.ReportEvent("Открыл журнал уведомлений");
                    break;

                case 3:
                    // The settings report carries a flag saying the user did not arrive from the
                    // servers list page.
                    var dict = new Dictionary<string, string>
                    {
                        {"isNavigatedFromServersListPage", "false"}
                    };
                    YandexMetricaReporter.ReportEvent("Перешел в настройки", dict);
                    break;
            }
        }

        /// <summary>
        /// A camera request from the assistant opens that camera, identified by its Guid, in full
        /// screen.
        /// </summary>
        private void OnShowCameraRequested(object sender, Guid e) => _connectionServerManager.OpenCameraInFullScreen(e);

        private void OnConnectedServerChanged(object sender, IServer server)
        {
            // On a server switch the page returns to the monitoring tab and the old chat is hidden
            // with speech muted before its stack is destroyed and rebuilt.
            NavigateTo(NavigationTabs.MonitoringTab);

            IsSmartAssistantChatVisible = false;
            if (SmartAssistantChatVm != null)
            {
                SmartAssistantChatVm.IsSpeechInputAllowed = false;
            }

            // This forces the next show to initialize the freshly built chat view model instead of
            // only revealing it.
            _needReInitializeAssistant = true;

            InitializeSmartAssistant();
        }

        private void OnShowViewRequested(object sender, GridView view)
        {
            // A view request from the assistant hides the chat and then switches the monitoring
            // tab's current view to the requested grid.
            HideAssistantAndNavigateToMonitoringTab();
            _currentViewController.ChangeCurrentView(view, true);
        }

        private void HideAssistantAndNavigateToMonitoringTab()
        {
            IsSmartAssistantChatVisible = false;
            // No null check is needed because this is reached only from assistant events, which
            // InitializeSmartAssistant wires after assigning SmartAssistantChatVm.
            SmartAssistantChatVm.IsSpeechInputAllowed = false;
            NavigateTo(NavigationTabs.MonitoringTab);
        }

        private void OnSmartAssistantChatHiding(object sender, EventArgs e)
        {
            IsSmartAssistantChatVisible = false;
            // Hiding mutes speech input; the else branch of ShowSmartAssistantChat turns it back
            // on when the chat is shown again.
            SmartAssistantChatVm.IsSpeechInputAllowed = false;
        }

        /// <summary>
        /// Nothing awaits this async void method, so any failure, including one from the chat's
        /// InitializeAsync, is caught and logged here instead of escaping.
        /// </summary>
        private async void ShowSmartAssistantChat()
        {
            try
            {
                YandexMetricaReporter.ReportEvent("Ассистент_открыл умного ассистента");

                if (_needReInitializeAssistant)
                {
                    // The flag is cleared before the await, so a second show during initialization
                    // takes the else branch rather than initializing twice. The chat is made
                    // visible first, so it appears while it loads.
                    _needReInitializeAssistant = false;
                    IsSmartAssistantChatVisible = true;
                    await SmartAssistantChatVm.InitializeAsync();
                }
                else
                {
                    SmartAssistantChatVm.IsSpeechInputAllowed = true;
                    IsSmartAssistantChatVisible = true;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "e4ad9629-80fc-4860-ac98-41d5502f4a62", "Couldn't show smart assistant");
            }
        }

        private void DisposeOldSmartAssistant()
        {
            // Teardown runs from consumers to dependencies: message storage, then the assistant,
            // then the network proxy it uses, then the chat view model.
            _messageStorage?.Dispose();
            _messageStorage = null;

            if (_smartAssistant != null)
            {
                // Handlers are detached before Dispose, so a disposing assistant cannot call back
                // into this view model.
                _smartAssistant.ShowViewRequested -= OnShowViewRequested;
                _smartAssistant.ShowCameraRequested -= OnShowCameraRequested;

                _smartAssistant.Dispose();
            }

            _smartAssistantNetworkProxy?.Dispose();
            SmartAssistantChatVm?.Destroy();
        }

        /// <summary>
        /// Always tears down the previous stack first. A cloud server only disables the chat and
        /// builds nothing; any other server gets a new stack built in dependency order, proxy to
        /// assistant to storage to chat view model.
        /// </summary>
        private void InitializeSmartAssistant()
        {
            DisposeOldSmartAssistant();

            if (_connectionServerManager.CurrentServer.ServerType == ServerType.Cloud)
            {
                IsSmartAssistantChatEnabled = false;
                return;
            }

            IsSmartAssistantChatEnabled = true;

            var pushNotificationsToken = _pushNotificationsService.GetToken();
            var smartAssistantConnectionParams = new SmartAssistant.Communication.ConnectionParameters(
                _environmentService.EnvironmentParameters.WebServicesAddresses.SmartAssistantAddress,
                _environmentService.DeviceInfo.DeviceId.ToString(),
                _connectionServerManager.CurrentServer,
                pushNotificationsToken,
                _environmentService.DeviceInfo.PlatformName,
                _environmentService.BrandInfo.Brand);

            _smartAssistantNetworkProxy = new SignalRSmartAssistantNetworkProxy(_logger, true);

            _smartAssistant = new SmartAssistant.Communication.SmartAssistant(_smartAssistantNetworkProxy,
                _connectionServerManager, _serversStorage, _facePhotoService,
                _appSettingsManager, smartAssistantConnectionParams, _logger);

            _messageStorage = new IterativeMessageStorage(_smartAssistant, _sqLite, _logger);

            var serverConfig = _connectionServerManager.CurrentServer;

            // Feature flags for the chat come from the current server's configuration, so they are
            // re-read on every rebuild.
            var availableFeaturesConfiguration = new AvailableFeatures
            {
                AreFacesFeaturesEnabled = serverConfig.ServerConfig.EnabledFeatures.IsAnyFacesModuleEnabled,
                IsSmartAssistantSupported = serverConfig.ServerConfig.EnabledFeatures.IsSmartAssistantSupported,
                IsDemoServer = serverConfig.IsDemoServer
            };

            SmartAssistantChatVm = new SmartAssistantChatVm(_smartAssistant, _speechServicesFactory,
                _dialogService, _logger, _navigationService,
                _appSettingsManager, _messageStorage, availableFeaturesConfiguration);

            // Events are wired last, once every object exists, so their handlers can rely on
            // SmartAssistantChatVm being set.
            _smartAssistant.ShowViewRequested += OnShowViewRequested;
            _smartAssistant.ShowCameraRequested += OnShowCameraRequested;
            SmartAssistantChatVm.SmartAssistantChatHiding += OnSmartAssistantChatHiding;
        }
    }
}
