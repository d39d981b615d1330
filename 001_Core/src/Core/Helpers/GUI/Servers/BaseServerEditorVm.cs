using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Cache;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Prism.Navigation;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Servers
{
    /// <summary>
    /// Editor of one server, new or stored, as the servers list opens it. The editor works on a
    /// copy, so the stored server stays as it was until the copy is saved. Saving a new server,
    /// or changes the connection depends on, first connects with them and saves only once that
    /// succeeded; other changes are saved at once.
    /// </summary>
    public abstract class BaseServerEditorVm : BaseViewModel, IInitialize
    {
        public const string IsForEditingParamName = "IsForEditing";
        public const string EditingServerParamName = "EditingServer";
        public const string IsActiveServerParamName = "IsActiveServer";

        /// <summary>
        /// Shown for a stored password, which is never shown itself.
        /// </summary>
        private const string PasswordMask = "********";

        private readonly INavigationService _navigationService;
        private readonly IServersStorage _serversStorage;
        private readonly IAppSettingsManager _appSettingsManager;
        private readonly IConnectionServerManager _connectionServerManager;
        private readonly ICustomDialogService _dialogService;
        private readonly IPreviewProvider _previewProvider;
        private readonly IPushNotificationsService _pushNotificationsService;
        private bool _isPasswordMasked;
        private bool _isSaving;

        protected BaseServerEditorVm(
            INavigationService navigationService,
            IServersStorage serversStorage,
            ILogger logger,
            IAppSettingsManager appSettingsManager,
            IConnectionServerManager connectionServerManager,
            ICustomDialogService dialogService,
            IEnvironmentService environmentService,
            IPreviewProvider previewProvider,
            IPushNotificationsService pushNotificationsService)
        {
            _navigationService = navigationService;
            _serversStorage = serversStorage;
            _appSettingsManager = appSettingsManager;
            _connectionServerManager = connectionServerManager;
            _dialogService = dialogService;
            _previewProvider = previewProvider;
            _pushNotificationsService = pushNotificationsService;
            Logger = logger;
            EnvironmentService = environmentService;
            SaveServerCommand = new Command(async () => await SaveServerAsync());
            ClearPasswordMaskCommand = new Command(ClearPasswordMask);
        }

        public ICommand SaveServerCommand { get; }

        /// <summary>
        /// Run when the password field gets the focus: the mask of a stored password gives way to
        /// an empty field. Left empty, the stored password is kept.
        /// </summary>
        public ICommand ClearPasswordMaskCommand { get; }

        public string Title
        {
            get => NotifyPropertyGet(() => Title);
            set => NotifyPropertySet(() => Title, value);
        }

        public string UserName
        {
            get => NotifyPropertyGet(() => UserName);
            set
            {
                NotifyPropertySet(() => UserName, value);
                ValidateUserName();
                CheckImportantSettingsChanged();
            }
        }

        /// <summary>
        /// What the user typed; ComposeServer turns it into what is stored.
        /// </summary>
        public string Password
        {
            get => NotifyPropertyGet(() => Password);
            set
            {
                if (value == Password)
                {
                    return;
                }

                NotifyPropertySet(() => Password, value);
                _isPasswordMasked = false;
                PasswordWasChanged = true;
                ValidatePassword();
                CheckImportantSettingsChanged();
            }
        }

        public bool PasswordWasChanged
        {
            get => NotifyPropertyGet(() => PasswordWasChanged);
            private set => NotifyPropertySet(() => PasswordWasChanged, value);
        }

        public bool IsInvalidUserName
        {
            get => NotifyPropertyGet(() => IsInvalidUserName);
            set => NotifyPropertySet(() => IsInvalidUserName, value);
        }

        /// <summary>
        /// False for a server about to be added.
        /// </summary>
        public bool IsForEditing
        {
            get => NotifyPropertyGet(() => IsForEditing);
            private set => NotifyPropertySet(() => IsForEditing, value);
        }

        /// <summary>
        /// No server is stored yet, leaving out the demo ones the list does not show.
        /// </summary>
        public bool IsEmptyServersList
        {
            get => NotifyPropertyGet(() => IsEmptyServersList);
            private set => NotifyPropertySet(() => IsEmptyServersList, value);
        }

        /// <summary>
        /// The app connects to this server on start; at most one server is, see
        /// AppSettings.AutoConnectionServerId.
        /// </summary>
        public bool IsAutoConnectServer
        {
            get => NotifyPropertyGet(() => IsAutoConnectServer);
            set => NotifyPropertySet(() => IsAutoConnectServer, value);
        }

        /// <summary>
        /// Another stored server connects on start, which this one replaces when it is set to.
        /// </summary>
        public bool AutoConnectServerAlreadyExist
        {
            get => NotifyPropertyGet(() => AutoConnectServerAlreadyExist);
            private set => NotifyPropertySet(() => AutoConnectServerAlreadyExist, value);
        }

        /// <summary>
        /// The server being edited is the one the app is connected to.
        /// </summary>
        public bool IsActiveServer
        {
            get => NotifyPropertyGet(() => IsActiveServer);
            set => NotifyPropertySet(() => IsActiveServer, value);
        }

        /// <summary>
        /// Saving has to connect again: always for a new server, and for a stored one when an
        /// edited setting is one the connection depends on.
        /// </summary>
        public bool ImportantSettingsChanged
        {
            get => NotifyPropertyGet(() => ImportantSettingsChanged);
            set => NotifyPropertySet(() => ImportantSettingsChanged, value);
        }

        protected IServer EditingServerCopy { get; private set; }

        protected IEnvironmentService EnvironmentService { get; }

        protected ILogger Logger { get; }

        /// <summary>
        /// Reads what the servers list sends: the server, whether it is stored already and whether
        /// it is the active one. A new server added to an empty list starts as the auto-connect
        /// one.
        /// </summary>
        public void Initialize(INavigationParameters parameters)
        {
            IsForEditing = parameters.GetValue<bool>(IsForEditingParamName);
            var editingServer = parameters.GetValue<IServer>(EditingServerParamName);
            var isActiveServer = parameters.GetValue<bool>(IsActiveServerParamName);

            EditingServerCopy = editingServer.GetServerCopy();
            IsEmptyServersList = !_serversStorage.GetAllServers().Any(server => !server.IsDemoServer);

            var autoConnectServerId = _appSettingsManager.GetSettings().AutoConnectionServerId;
            var isAutoConnect = autoConnectServerId == editingServer.ServersStorageId.ToString()
                                || (!IsForEditing && IsEmptyServersList);
            AutoConnectServerAlreadyExist = !isAutoConnect
                                            && Guid.TryParse(autoConnectServerId, out var autoConnectServerGuid)
                                            && _serversStorage.GetServer(autoConnectServerGuid) != null;

            // The field starts empty, or masked over a stored password, and counts as unchanged.
            _isPasswordMasked = IsForEditing && !string.IsNullOrEmpty(EditingServerCopy.Password);
            NotifyPropertySet(() => Password, _isPasswordMasked ? PasswordMask : string.Empty);

            SetTitle();
            SetProperties(EditingServerCopy, isAutoConnect, isActiveServer);
            PasswordWasChanged = false;
            ValidatePassword();
            CheckImportantSettingsChanged();
        }

        protected abstract void SetTitle();

        protected abstract void CheckImportantSettingsChanged();

        /// <summary>
        /// Fills the editor's fields from the server copy.
        /// </summary>
        protected abstract void SetProperties(IServer editingServer, bool isAutoConnect, bool isActiveServer);

        protected abstract void ValidateUserName();

        /// <summary>
        /// Any password, an empty one too, is valid unless a subclass says otherwise.
        /// </summary>
        protected virtual void ValidatePassword()
        {
        }

        /// <summary>
        /// Writes the edited fields into EditingServerCopy and returns it.
        /// </summary>
        protected abstract IServer ComposeServer();

        private void ClearPasswordMask()
        {
            if (!_isPasswordMasked)
            {
                return;
            }

            _isPasswordMasked = false;
            NotifyPropertySet(() => Password, string.Empty);
        }

        /// <summary>
        /// A second tap while saving is ignored. A failed connect leaves the stored server as it
        /// was and tells the user why.
        /// </summary>
        private async Task SaveServerAsync()
        {
            if (_isSaving)
            {
                return;
            }

            _isSaving = true;
            try
            {
                var server = ComposeServer();
                if (ImportantSettingsChanged)
                {
                    await ConnectAndSaveAsync(server);
                }
                else
                {
                    Save(server);
                    // The connection keeps the server object it was given; it takes the saved one,
                    // so a later save of the current server does not bring the old settings back.
                    if (IsActiveServer)
                    {
                        _connectionServerManager.CurrentServer = server;
                    }

                    await _navigationService.GoBackAsync();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (ServerConnectionException ex)
            {
                var error = ex.ConnectionState.GetLocalizedDescription();
                Logger.LogError(ex, "3d0c7a5e-8f41-4b7a-9e2c-61b5d8f0a9c4", "Connection error: " + error);
                await _dialogService.ShowMessageAsync(MessageDialogType.Error, error);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "9b4e2f17-5c3d-4a86-b0e1-7f2a6d9c8e53", "Couldn't connect to the edited server.");
                await _dialogService.ShowMessageAsync(MessageDialogType.Error, LocalizationResource.ConnectionServerError2);
            }
            finally
            {
                _isSaving = false;
            }
        }

        /// <summary>
        /// As the servers list connects: behind the wait dialog, which can cancel it, the server
        /// connects, gets its preview and is saved; then it becomes the current server. When a
        /// server was connected before, the main page lies under the servers list, which is asked
        /// to go back to it; otherwise the app starts over at the main page.
        /// </summary>
        private async Task ConnectAndSaveAsync(IServer server)
        {
            var wasConnected = _connectionServerManager.CurrentServer != null;

            await _dialogService.ShowWaitOperationAsync(async cancellationToken =>
                {
                    await server.Connect(_connectionServerManager, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    await _previewProvider.RequestPreviewAsync(server);
                    cancellationToken.ThrowIfCancellationRequested();

                    Save(server);
                    await _pushNotificationsService.SendDeviceInfoToPushServer();
                },
                true,
                async () =>
                {
                    _connectionServerManager.CurrentServer = server;

                    if (wasConnected)
                    {
                        await _navigationService.GoBackAsync(new NavigationParameters
                        {
                            { ServersListVm.NeedNavigateToMainPageParamName, true }
                        });
                    }
                    else
                    {
                        await _navigationService.NavigateAsync("/RootPage/MainTabbedPage");
                    }
                });
        }

        /// <summary>
        /// Stores the server and keeps the auto-connect setting in step with the switch.
        /// </summary>
        private void Save(IServer server)
        {
            _serversStorage.SaveServer(server);

            var settings = _appSettingsManager.GetSettings();
            var serverId = server.ServersStorageId.ToString();
            if (IsAutoConnectServer)
            {
                settings.AutoConnectionServerId = serverId;
            }
            else if (settings.AutoConnectionServerId == serverId)
            {
                settings.AutoConnectionServerId = Guid.Empty.ToString();
            }
            else
            {
                return;
            }

            _appSettingsManager.SaveSettings(settings);
        }
    }
}
