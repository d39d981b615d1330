/*
 * Backs the server-selection page: it builds two observable lists, self-managed and cloud servers,
 * from storage, then connects to a chosen, auto-connect or push-notified server and routes to
 * editors, settings or the main page. Initialize records whether the page was opened from
 * settings, and that mode controls the title, toolbar, back navigation, push registration and
 * where a successful connection leads. OnAppearing reloads the lists, then either auto-connects
 * once or replays a stored push message. Every connection runs through ConnectToServer, which uses
 * the _isConnecting flag to drop overlapping requests. Storage change events rebuild both lists
 * until Destroy unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.AppModel;
using Prism.Navigation;
using Core.Helpers.Cache;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Rebranding;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Core.Helpers.AppEnvironment;
using static SharedLogic;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Servers
{
    /// <summary>
    /// The Prism interfaces let the navigation framework drive Initialize, OnNavigatedTo/From,
    /// OnAppearing and Destroy. INotificationHandler delivers push messages to HandleNotification
    /// while this instance is registered with the registrator.
    /// </summary>
    public class ServersListVm : BaseViewModel, IInitialize, IConfirmNavigation, IDestructible,
        INavigatedAware, IPageLifecycleAware, INotificationHandler
    {
        /// <summary>
        /// Key of the bool parameter read in Initialize. True switches the page into settings mode.
        /// </summary>
        public const string IsNavigatedFromSettingsParamName = "IsNavigatedFromSettingsPage";
        /// <summary>
        /// Key read in OnNavigatedTo. When true, the page goes straight back and skips push
        /// registration.
        /// </summary>
        public const string NeedNavigateToMainPageParamName = "NeedNavigateToMainPage";
        /// <summary>
        /// Key read in CanNavigate. Only a navigation carrying this key is checked against
        /// IsAvailableNavigationToBack.
        /// </summary>
        public const string IsNavigatingToBackParamName = "IsNavigatingToBack";

        private readonly IPushNotificationsService _pushNotificationsService;
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly ICustomDialogService _dialogService;
        private readonly IRebranding _rebranding;
        private readonly ILogger _logger;
        private readonly INavigationService _navigationService;
        private readonly INotificationHandlersRegistrator _notificationHandlersRegistrator;
        private readonly IServersStorage _serversStorage;
        private readonly IPreviewProvider _previewProvider;
        /// <summary>
        /// Guards ConnectToServer against a second connection while one is running. It is set
        /// before the wait dialog and cleared after the dialog returns or its error is handled.
        /// </summary>
        private volatile bool _isConnecting;
        /// <summary>
        /// True from construction until the first OnAppearing completes, so auto-connect is tried
        /// on the first appearance only. ConnectToServer also reads it, but only to log whether the
        /// connection counts as an auto-connect.
        /// </summary>
        private bool _needAutoconnectToServer;
        /// <summary>
        /// Set in Initialize. When true it suppresses auto-connect and push registration, and a
        /// successful connection goes back instead of opening the main page.
        /// </summary>
        private bool _isNavigatedFromSettings;
        /// <summary>
        /// Pending push message, taken from the navigation parameters or stored when it arrives
        /// before the lists are loaded. OnAppearing consumes it and then clears it.
        /// </summary>
        private INotificationMessage _notificationMessage;

        public ServersListVm(INavigationService navigationService, IServersStorage serversStorage,
            IConnectionServerManager connectionServerManager, ILogger logger,
            INotificationHandlersRegistrator notificationHandlersRegistrator,
            IAppSettingsManager appSettingsManager, ICustomDialogService dialogService,
            IEnvironmentService environmentService, IPreviewProvider previewProvider, IPushNotificationsService pushNotificationsService)
        {
            _navigationService = navigationService;
            _serversStorage = serversStorage;
            _connectionServerManager = connectionServerManager;
            _logger = logger;
            _notificationHandlersRegistrator = notificationHandlersRegistrator;
            _appSettingsManager = appSettingsManager;
            _dialogService = dialogService;
            // Only the brand info is kept from the environment service. AddCloudServer uses its
            // cloud website to build the new server's address.
            _rebranding = environmentService.BrandInfo;
            _previewProvider = previewProvider;
            _pushNotificationsService = pushNotificationsService;
            OpenSettingsCommand = new Command(ExecuteOpenSettingsCommand);
            // The command parameter is the tapped list item. ConnectToServerAsync ignores any
            // other value.
            ConnectToServerCommand = new Command(async o => await ConnectToServerAsync(o));
            AddServerCommand = new Command(ExecuteAddServerCommand, () => true);
            AddCloudServerCommand = new Command(AddCloudServer, () => true);
            WatchDemoCommand = new Command(WatchDemo);
            EditServerCommand = new Command(EditServer);
            RemoveServerCommand = new Command(RemoveServer);
            Servers = new ObservableCollection<ServersListItemVm>();
            CloudServers = new ObservableCollection<ServersListItemVm>();
            IsAvailableNavigationToBack = true;
            IsToolBarAvailable = true;
            // Starts true so the page shows loading until the first OnAppearing finishes.
            IsLoading = true;
            // Restores the last chosen tab. Because the setter writes the value back, settings are
            // saved once during construction.
            SelectedListIndex = _appSettingsManager.GetSettings().LastSelectedServersTab;
            // Released in Destroy. Until then storage holds a reference to this instance through
            // the event.
            _serversStorage.ServersUpdated += OnServersUpdated;
            _needAutoconnectToServer = true;
            // Captured once here. WatchDemo checks the live current server again before
            // connecting.
            IsDemoActive = (_connectionServerManager.CurrentServer != null) &&
                           _connectionServerManager.CurrentServer.IsDemoServer;
        }

        #region -- Public properties --

        public ICommand AddServerCommand { get; }

        public ICommand AddCloudServerCommand { get; }

        public ICommand WatchDemoCommand { get; }

        public ICommand EditServerCommand { get; }

        public ICommand RemoveServerCommand { get; }

        public ICommand OpenSettingsCommand { get; }

        public ICommand ConnectToServerCommand { get; }

        /// <summary>
        /// Set in Initialize. Consulted by CanNavigate when a back navigation is requested.
        /// </summary>
        public bool IsAvailableNavigationToBack
        {
            get => NotifyPropertyGet(() => IsAvailableNavigationToBack);
            private set => NotifyPropertySet(() => IsAvailableNavigationToBack, value);
        }

        public bool IsDemoActive
        {
            get => NotifyPropertyGet(() => IsDemoActive);
            private set => NotifyPropertySet(() => IsDemoActive, value);
        }

        public string ServersTitle
        {
            get => NotifyPropertyGet(() => ServersTitle);
            set => NotifyPropertySet(() => ServersTitle, value);
        }

        public ObservableCollection<ServersListItemVm> Servers
        {
            get => NotifyPropertyGet(() => Servers);
            set => NotifyPropertySet(() => Servers, value);
        }

        public ObservableCollection<ServersListItemVm> CloudServers
        {
            get => NotifyPropertyGet(() => CloudServers);
            set => NotifyPropertySet(() => CloudServers, value);
        }

        public bool IsToolBarAvailable
        {
            get => NotifyPropertyGet(() => IsToolBarAvailable);
            set => NotifyPropertySet(() => IsToolBarAvailable, value);
        }

        public bool IsLoading
        {
            get => NotifyPropertyGet(() => IsLoading);
            set => NotifyPropertySet(() => IsLoading, value);
        }

        /// <summary>
        /// The setter saves settings on every change, including the programmatic changes made in
        /// OnAppearing and OpenServerEditorAsync. The code casts ServerType to this index, so tab
        /// positions correspond to ServerType values.
        /// </summary>
        public int SelectedListIndex
        {
            get => NotifyPropertyGet(() => SelectedListIndex);
            set
            {
                NotifyPropertySet(() => SelectedListIndex, value);

                var settings = _appSettingsManager.GetSettings();
                // Reads back through the getter, so the stored value is whatever NotifyPropertySet
                // kept.
                settings.LastSelectedServersTab = SelectedListIndex;
                _appSettingsManager.SaveSettings(settings);
            }
        }

        #endregion

        #region -- IConfirmNavigation implementation --

        /// <summary>
        /// Navigations without the back key are always allowed. With the key, a back navigation is
        /// refused only when IsAvailableNavigationToBack is false. Example: on the entrance page
        /// that flag is false, so a parameter of true makes this return false.
        /// </summary>
        public bool CanNavigate(INavigationParameters parameters)
        {
            if (!parameters.ContainsKey(IsNavigatingToBackParamName))
                return true;

            var isNavigatingToBack = parameters.GetValue<bool>(IsNavigatingToBackParamName);
            return IsAvailableNavigationToBack || !isNavigatingToBack;
        }

        #endregion

        #region -- IDestructible implementation --

        /// <summary>
        /// Undoes the storage subscription and the push handler registration so neither keeps
        /// calling into a destroyed view model.
        /// </summary>
        public void Destroy()
        {
            _serversStorage.ServersUpdated -= OnServersUpdated;
            _notificationHandlersRegistrator.UnregisterCurrentNotificationsHandler(this);
        }

        #endregion

        #region -- IInitialize implementation --

        public void Initialize(INavigationParameters parameters)
        {
            // Stores the mode that OnNavigatedTo, OnNavigatedFrom, OnAppearing and ConnectToServer
            // all read later.
            _isNavigatedFromSettings = parameters.GetValue<bool>(IsNavigatedFromSettingsParamName);

            // Reports an analytics event only when the list is opened from settings.
            if (_isNavigatedFromSettings)
                YandexMetricaReporter.ReportEvent("Открыл список серверов");

            // From settings the toolbar is hidden and back navigation is allowed. On the entrance
            // page the toolbar is shown and back navigation is blocked.
            IsToolBarAvailable = !_isNavigatedFromSettings;
            IsAvailableNavigationToBack = _isNavigatedFromSettings;
            ServersTitle = _isNavigatedFromSettings ? LocalizationResource.ConfigureSystems : LocalizationResource.EntranceTitle;
            // A push message delivered with the navigation is kept for OnAppearing to handle once
            // the lists are loaded.
            _notificationMessage = parameters.GetValue<INotificationMessage>("PushNotification");
        }

        #endregion

        #region -- INavigated implementation --

        /// <summary>
        /// In settings mode the handler was never registered in OnNavigatedTo, so there is nothing
        /// to unregister.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            if (_isNavigatedFromSettings)
                return;

            _notificationHandlersRegistrator.UnregisterCurrentNotificationsHandler(this);
        }

        /// <summary>
        /// This is async void and nothing awaits it, so failures are caught and logged here.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                var needNavigateToMainPage = parameters.GetValue<bool>(NeedNavigateToMainPageParamName);

                if (needNavigateToMainPage)
                {
                    // Leaves immediately when requested, without registering for push messages.
                    await _navigationService.GoBackAsync();
                    return;
                }

                if (_isNavigatedFromSettings)
                {
                    return;
                }

                // From here on, push messages reach HandleNotification until OnNavigatedFrom or
                // Destroy unregisters this instance.
                _notificationHandlersRegistrator.RegisterCurrentNotificationsHandler(this);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "e1ec1277-3438-4655-80d4-653528d61586", "fail navigate to serverslistVm");
            }
        }

        #endregion

        #region -- INotificationHandler implementation --

        /// <summary>
        /// Async void entry point for pushes. Exceptions are logged because the caller cannot
        /// observe them.
        /// </summary>
        public async void HandleNotification(INotificationMessage message)
        {
            try
            {
                await HandleNotificationInternalAsync(message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "24549093-bcc3-4741-9069-10d52c258f3a", "Notification handling error");
            }
        }

        #endregion

        #region -- IPageLifecycleAware implementation --

        /// <summary>
        /// Runs on every appearance, so both lists are rebuilt each time the page is shown.
        /// </summary>
        public async void OnAppearing()
        {
            try
            {
                IsLoading = true;

                await UpdateServersListAsync();

                // A single id in settings marks the auto-connect server, and the self-managed list
                // is searched before the cloud list.
                var autoConnectServerVm = Servers.FirstOrDefault(server => server.IsAutoConnect);
                if (autoConnectServerVm == null)
                {
                    autoConnectServerVm = CloudServers.FirstOrDefault(server => server.IsAutoConnect);
                }

                // Auto-connect needs a flagged server, entrance mode, the first appearance and no
                // pending push message. A pending message takes the else branch instead.
                if (autoConnectServerVm != null && !_isNavigatedFromSettings && _needAutoconnectToServer &&
                    _notificationMessage == null)
                {
                    // Switches to the tab of the server's type before connecting, which also saves
                    // that tab to settings.
                    SelectedListIndex = (int) autoConnectServerVm.ServerModel.ServerType;
                    YandexMetricaReporter.ReportEvent("Имеет активный сервер автоподключения");
                    await ConnectToServerAsync(autoConnectServerVm);
                }
                else if (_notificationMessage != null)
                {
                    await HandleNotificationInternalAsync(_notificationMessage);
                    // Cleared after handling so the same message is not replayed on a later
                    // appearance.
                    _notificationMessage = null;
                }

                // Cleared even when nothing was auto-connected, so later appearances never
                // auto-connect.
                _needAutoconnectToServer = false;

                IsLoading = false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "da627ee4-a1f8-4202-b386-fb56e69d0834", "fail update servers and auto connect");
            }
        }

        public void OnDisappearing()
        {
        }

        #endregion

        /// <summary>
        /// Prepares a new cloud server whose address comes from the brand's cloud website, with a
        /// blank name and credentials and a fresh storage id. It is not saved here; the editor
        /// receives it as a new server because isForEditing is false.
        /// </summary>
        private async void AddCloudServer()
        {
            try
            {
                var newServer = new CloudServer
                {
                    IpAddress = $"https://{_rebranding.CloudWebsite}/api/v1/connection",
                    Name = string.Empty,
                    IsSecureConnection = false,
                    IsActiveDirectoryUser = false,
                    IsPushNotificationActive = true,
                    User = string.Empty,
                    Password = string.Empty,
                    ServersStorageId = Guid.NewGuid()
                };

                await OpenServerEditorAsync(false, newServer, false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "23010a1d-0f5b-4bac-yyyy-42c48e0e2fb0", "fail create cloud server");
            }
        }

        /// <summary>
        /// Does nothing if the demo is already the current server. The lists never contain the demo
        /// server, so it is read straight from storage and passed to ConnectToServer, which skips
        /// the active-item check in ConnectToServerAsync.
        /// </summary>
        private async void WatchDemo()
        {
            if (_connectionServerManager.CurrentServer != null && _connectionServerManager.CurrentServer.IsDemoServer)
            {
                return;
            }

            var server = _serversStorage.GetAllServers().FirstOrDefault(s => s.IsDemoServer);

            if (server != null)
            {
                await ConnectToServer(null, server);
            }
        }

        /// <summary>
        /// Flow: confirm with a different text for the active server, then optionally unsubscribe
        /// from push under a wait dialog. After that it removes the server from storage, clears the
        /// auto-connect id if it pointed here, and resets navigation if the active server was
        /// removed.
        /// </summary>
        private async void RemoveServer(object obj)
        {
            // Ignores any parameter that is not a list item.
            var removingServerVm = obj as ServersListItemVm;
            if (removingServerVm == null)
                return;

            var isActiveServer = removingServerVm.IsActiveServer;
            var confirmationResult = isActiveServer
                ? await _dialogService.ShowConfirmAsync(LocalizationResource.DeleteActiveServer)
                : await _dialogService.ShowConfirmAsync(LocalizationResource.DeleteServer);

            if (confirmationResult == false)
                return;

            var removingServer = removingServerVm.ServerModel;
            try
            {
                var canRemoveServer = true;

                if (removingServer.IsPushNotificationActive)
                {
                    // An unsubscribe failure asks the user only on iOS. On other platforms removal
                    // goes ahead whatever the result.
                    await _dialogService.ShowWaitOperationAsync(async cancellationToken =>
                    {
                        var unsubscribeResponse = await removingServer.UnsubscribeToPushAsync(_connectionServerManager);

                        if (unsubscribeResponse != PushSubscriptionCommandResult.Success && Device.RuntimePlatform == Device.iOS)
                        {
                            confirmationResult = await _dialogService.ShowConfirmAsync(LocalizationResource.FailUnsubscribeFromPushWhileRemoving);

                            if (confirmationResult == false)
                            {
                                canRemoveServer = false;
                            }
                        }
                    }, false, null);
                }

                // canRemoveServer is only changed inside the wait-dialog lambda and is checked
                // after that dialog completes.
                if (canRemoveServer == false)
                {
                    return;
                }

                // Evaluated before removal by comparing the stored setting with this server's id
                // as strings.
                var needResetAutoconnectionServerId = _appSettingsManager.GetSettings().AutoConnectionServerId == removingServer.ServersStorageId.ToString();

                _serversStorage.RemoveServer(removingServer);

                if (needResetAutoconnectionServerId)
                {
                    var appSettings = _appSettingsManager.GetSettings();
                    // Reset to the empty Guid's string, which no server id from Guid.NewGuid
                    // matches.
                    appSettings.AutoConnectionServerId = Guid.Empty.ToString();
                    _appSettingsManager.SaveSettings(appSettings);
                }

                if (isActiveServer)
                {
                    // Passes entrance mode explicitly, so the rebuilt page behaves as the start
                    // page.
                    var parameters = new NavigationParameters();
                    parameters.Add(IsNavigatedFromSettingsParamName, false);
                    // The absolute path replaces the navigation stack with a fresh servers page.
                    // CurrentServer is cleared only after that navigation returns.
                    await _navigationService.NavigateAsync("/RootPage/ServersManagementPage", parameters);
                    _connectionServerManager.CurrentServer = null;
                }

                // Reported only when removal succeeds without an exception.
                YandexMetricaReporter.ReportEvent("Удалил сервер");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "52f092a6-9ddb-49af-bef1-43e0f1ff189d",
                    "The error occurred while removing server from storage", true);
            }
        }

        private async void EditServer(object obj)
        {
            // Ignores any parameter that is not a list item.
            if (!(obj is ServersListItemVm serverVm))
                return;

            var editingServer = serverVm.ServerModel;
            // Passes the item's active state so the editor knows it is changing the connected
            // server.
            await OpenServerEditorAsync(true, editingServer, serverVm.IsActiveServer);
        }

        /// <summary>
        /// Storage change handler. It is async void, so errors are logged here.
        /// </summary>
        private async void OnServersUpdated(object sender, EventArgs e)
        {
            try
            {
                await UpdateServersListAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "74f26b75-cb32-4701-afda-a253e13d07e4", "fail update servers list on updating raised");
            }
        }

        /// <summary>
        /// Builds new collections on a background thread and then replaces both properties, instead
        /// of changing the bound collections in place. Demo servers are skipped. Example: storage
        /// holding one self-managed, one cloud and one demo server yields one item in Servers and
        /// one in CloudServers.
        /// </summary>
        private async Task UpdateServersListAsync()
        {
            var serversViewModels = new ObservableCollection<ServersListItemVm>();
            var cloudServersViewModels = new ObservableCollection<ServersListItemVm>();

            await Task.Run(() =>
            {
                // Read once per rebuild and compared as a string with each server's id.
                var autoConnectServerId = _appSettingsManager.GetSettings().AutoConnectionServerId;

                foreach (var server in _serversStorage.GetAllServers())
                {
                    if (server.IsDemoServer)
                    {
                        continue;
                    }

                    var serverVm = new ServersListItemVm(server);

                    if (server.ServersStorageId.ToString() == autoConnectServerId)
                        serverVm.IsAutoConnect = true;

                    serverVm.Preview = _previewProvider.GetServerPreview(server);
                    // When no server is current, the null-conditional gives null and the
                    // comparison is false, so no item is marked active.
                    serverVm.IsActiveServer =
                        serverVm.ServerModel.ServersStorageId == _connectionServerManager.CurrentServer
                            ?.ServersStorageId;

                    // The item's IsCloudServer flag decides which tab the server appears in.
                    if (serverVm.IsCloudServer)
                    {
                        cloudServersViewModels.Add(serverVm);
                    }
                    else
                    {
                        serversViewModels.Add(serverVm);
                    }
                }
            });

            // Both properties are reassigned, which raises a change notification for each list.
            Servers = serversViewModels;
            CloudServers = cloudServersViewModels;
        }

        private async void ExecuteAddServerCommand()
        {
            // Defaults for a new self-managed server. The name is numbered from the current
            // self-managed count; with two listed, the suffix is 3.
            var newServer = new SelfManagedServer
            {
                IpAddress = "192.168.0.1",
                Name = $"{LocalizationResource.SurveillanceSystemDefaultName} {Servers.Count + 1}",
                IsSecureConnection = false,
                IsActiveDirectoryUser = false,
                IsPushNotificationActive = true,
                User = "root",
                Password = string.Empty,
                ServersStorageId = Guid.NewGuid()
            };

            await OpenServerEditorAsync(false, newServer, false);
        }

        /// <summary>
        /// Picks the editor page by server type and passes the editing mode, the server model and
        /// its active state as parameters.
        /// </summary>
        private async Task OpenServerEditorAsync(bool isForEditing, IServer editingServer, bool isActiveServer)
        {
            var parameters = new NavigationParameters
            {
                {"IsForEditing", isForEditing},
                {"EditingServer", editingServer},
                {"IsActiveServer", isActiveServer}
            };

            if (editingServer.ServerType == ServerType.SelfManaged)
            {
                await _navigationService.NavigateAsync("SelfManagedServerEditorPage", parameters);
            }
            else
            {
                await _navigationService.NavigateAsync("CloudServerEditorPage", parameters);
            }

            // Runs after the navigation call returns and selects the tab that matches the server
            // type, which also saves it to settings.
            SelectedListIndex = (int) editingServer.ServerType;
        }

        private async Task ConnectToServerAsync(object selectedServerVm,
            INotificationMessage notificationMessage = null)
        {
            // Any value that is not a list item, or the server that is already active, is ignored.
            if (!(selectedServerVm is ServersListItemVm serverVm) || serverVm.IsActiveServer)
                return;

            var server = serverVm.ServerModel;
            await ConnectToServer(notificationMessage, server);
        }

        /// <summary>
        /// Single connection path used by manual taps, auto-connect, push messages and the demo.
        /// The connect work runs inside the wait dialog with a cancellation token, and the last
        /// lambda is the only place where CurrentServer is assigned and navigation happens.
        /// </summary>
        private async Task ConnectToServer(INotificationMessage notificationMessage, IServer server)
        {
            // A second request while connecting, such as a quick double tap, returns silently.
            if (_isConnecting)
            {
                return;
            }

            _isConnecting = true;
            var navigationParameters = new NavigationParameters();

            // The push message is forwarded so the main page can open it after the connection
            // succeeds.
            if (notificationMessage != null)
                navigationParameters.Add("PushNotification", notificationMessage);

            try
            {
                await _dialogService.ShowWaitOperationAsync(async cancellationToken =>
                    {
                        // Used only in the log entry below.
                        var isAutoConnect = _needAutoconnectToServer &&
                                            _appSettingsManager.GetSettings().AutoConnectionServerId ==
                                            server.ServersStorageId.ToString();

                        _logger.LogInfo(
                            $"Connect to server: " +
                            $"\n\tName = {server.Name}" +
                            $"\n\tAddress = {server.IpAddress}" +
                            $"\n\tType = {server.ServerType}" +
                            $"\n\tIsPushNotificationActive = {server.IsPushNotificationActive}" +
                            $"\n\tOpen notification message = {notificationMessage != null}" +
                            $"\n\tIs auto connect = {isAutoConnect}");

                        await server.Connect(_connectionServerManager, cancellationToken);

                        _logger.LogInfo($"Connect success, ServerConfig:\n\t{server.ServerConfig}");

                        // Cancellation is checked between steps, so a cancel after connecting
                        // stops before the preview request, the analytics event and the storage
                        // save.
                        cancellationToken.ThrowIfCancellationRequested();

                        await _previewProvider.RequestPreviewAsync(server);

                        var parameters = new Dictionary<string, string> {{"serverType", server.ServerType.ToString()}};
                        YandexMetricaReporter.ReportEvent("Подключился к серверу", parameters);

                        // A second check right before saving keeps a cancelled connection out of
                        // storage.
                        cancellationToken.ThrowIfCancellationRequested();
                        _serversStorage.SaveServer(server);

                        await _pushNotificationsService.SendDeviceInfoToPushServer();
                    },
                    true,
                    async () =>
                    {
                        _connectionServerManager.CurrentServer = server;

                        // In settings mode the app returns to the previous page. Otherwise it
                        // opens the main tabbed page with any push message.
                        if (_isNavigatedFromSettings)
                        {
                            await _navigationService.GoBackAsync();
                        }
                        else
                        {
                            await _navigationService.NavigateAsync("MainTabbedPage", navigationParameters);
                        }
                    });
            }
            catch (OperationCanceledException)
            {
            }
            catch (ServerConnectionException ex)
            {
                // Connection-state failures are logged and shown with the state's localized
                // description. Any other exception shows a generic message.
                var error = ex.ConnectionState.GetLocalizedDescription();
                _logger.LogError(ex, "e4907739-002f-4b7b-917d-a47ed5784617", "Connection error: " + error);
                await _dialogService.ShowMessageAsync(MessageDialogType.Error, error);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "c675cb1c-b541-4092-9c11-6f7b8461b859", "Couldn't connect to selected server.");
                await _dialogService.ShowMessageAsync(MessageDialogType.Error,
                    LocalizationResource.ConnectionServerError2);
            }

            // Reached after success or any handled exception, which lets the next connection
            // request proceed.
            _isConnecting = false;
        }

        private async void ExecuteOpenSettingsCommand()
        {
            try
            {
                // Tells the settings page that it was opened from this list.
                var parameters = new NavigationParameters {{"IsNavigatedFromServersListPage", true}};
                await _navigationService.NavigateAsync("SettingsPage", parameters);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "48433C1C-EA76-4BDC-9B8B-9942D312333C", "error while opening settings", true);
            }
        }

        /// <summary>
        /// Push messages arriving before the list is loaded are kept and replayed by OnAppearing.
        /// Servers are searched by their own id, CloudServers by the ids of their internal servers
        /// (those push registers), and a message with no matching sender is dropped.
        /// </summary>
        private async Task HandleNotificationInternalAsync(INotificationMessage notificationMessage)
        {
            // Empty server lists may only mean the first load has not finished yet, so the
            // message is stored for OnAppearing to handle.
            if (Servers.Count == 0 && CloudServers.Count == 0)
            {
                // The stored message is consumed by OnAppearing after the next list load.
                _notificationMessage = notificationMessage;
                return;
            }
            
            // Example: when the sender id equals a self-managed server's ServerConfig.ServerId,
            // that item is chosen. Otherwise the first cloud server with an internal server of
            // that id is chosen.
            var serverVmToConnect = Servers.FirstOrDefault(s => s.ServerModel.ServerConfig.ServerId == notificationMessage.SenderId)
                                    ?? CloudServers.FirstOrDefault(s => s.ServerModel is CloudServer cloud &&
                                           cloud.InternalServers.Any(i => i.ServerConfig.ServerId == notificationMessage.SenderId));
            if (serverVmToConnect == null)
                return;

            // ConnectToServerAsync returns without doing anything when the matched server is
            // already active.
            await ConnectToServerAsync(serverVmToConnect, notificationMessage);
        }        
    }
}
