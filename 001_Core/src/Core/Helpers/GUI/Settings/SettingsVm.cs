/*
 * Backs the settings screen by exposing one navigation command per settings sub-page, plus three
 * flags the view binds to. The constructor wires each command to a private handler and subscribes
 * to server-change and server-list events. It then runs the server-list handler once, so the
 * notifications flag is set before any update arrives. Initialize reads the navigation parameters,
 * hides the server section when the caller came from the servers list, reports an analytics event
 * and recomputes personal-account availability from the current server. Every handler that
 * navigates or opens a browser catches and logs its exception instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Storage;
using Prism.Navigation;
using static SharedLogic;
using Xamarin.Essentials;
using Xamarin.Forms;
using NLog;
using ILogger = Core.Helpers.Logging.ILogger;

namespace Core.Helpers.GUI.Settings
{
    public class SettingsVm : BaseViewModel, IInitialize
    {
        /// <summary>
        /// Callers set this key to true when opening settings from the servers list page;
        /// Initialize reads it with GetValue&lt;bool&gt;, so a missing key gives false and server
        /// settings stay visible.
        /// </summary>
        public const string IsNavigatedFromServersParamName = "IsNavigatedFromServersListPage";

        private readonly IConnectionServerManager _connectionServerManager;
        private readonly IEnvironmentService _environmentService;
        private readonly ILogger _logger;
        private readonly IServersStorage _serversStorage;
        private readonly INavigationService _navigationService;

        public SettingsVm(INavigationService navigationService,
            ILogger logger,
            IEnvironmentService environmentService,
            IConnectionServerManager connectionServerManager,
            IServersStorage serversStorage)
        {
            _serversStorage = serversStorage;
            _navigationService = navigationService;
            _logger = logger;
            _environmentService = environmentService;
            _connectionServerManager = connectionServerManager;

            // Each command runs an async void handler, so Execute returns before navigation
            // completes; only ShowServersAsync takes the command parameter, and it ignores it.
            ShowServersCommand = new Command(ShowServersAsync);
            ShowViewsCommand = new Command(ShowViewsAsync);
            ShowVideoSettingsCommand = new Command(ShowVideoSettingsAsync);
            ShowApplicationSettingsCommand = new Command(ShowApplicationSettingsAsync);
            ShowFeedbackSettingsCommand = new Command(ShowFeedbackSettingsAsync);
            ShowPushSettingsCommand = new Command(ShowPushSettingsAsync);
            GoToCloudSettingsInBrowserCommand = new Command(GoToCloudSettingsInBrowser);
            // Keeps IsPersonalAccountAvailable current when the connection switches servers while
            // this view model is alive.
            _connectionServerManager.ConnectedServerChanged += OnConnectedServerChanged;

            serversStorage.ServersUpdated += OnServersUpdated;
            // Called directly once so AreNotificationsSettingsVisible reflects servers already in
            // storage, rather than staying false until the first ServersUpdated event.
            OnServersUpdated(this, EventArgs.Empty);
        }

        #region Свойства

        /// <summary>
        /// Set in Initialize; false only when the page was reached from the servers list.
        /// </summary>
        public bool AreServerSettingsVisible
        {
            get => NotifyPropertyGet(() => AreServerSettingsVisible);
            set => NotifyPropertySet(() => AreServerSettingsVisible, value);
        }

        /// <summary>
        /// True when at least one stored server is not a demo server; an empty server list gives
        /// false.
        /// </summary>
        public bool AreNotificationsSettingsVisible
        {
            get => NotifyPropertyGet(() => AreNotificationsSettingsVisible);
            set => NotifyPropertySet(() => AreNotificationsSettingsVisible, value);
        }

        /// <summary>
        /// True only for a connected cloud server that is not a demo server.
        /// </summary>
        public bool IsPersonalAccountAvailable
        {
            get => NotifyPropertyGet(() => IsPersonalAccountAvailable);
            set => NotifyPropertySet(() => IsPersonalAccountAvailable, value);
        }

        #endregion

        public ICommand ShowViewsCommand { get; }
        public ICommand ShowServersCommand { get; }
        public ICommand ShowVideoSettingsCommand { get; }
        public ICommand ShowApplicationSettingsCommand { get; }
        public ICommand ShowFeedbackSettingsCommand { get; }
        public ICommand ShowPushSettingsCommand { get; }
        public ICommand GoToCloudSettingsInBrowserCommand { get; }

        /// <summary>
        /// Перевызывается всегда, когда перешли на страницу
        /// </summary>
        /// <param name="parameters">Параметры пришли</param>
        public void Initialize(INavigationParameters parameters)
        {
            var isNavigatedFromServerList
                = parameters.GetValue<bool>(IsNavigatedFromServersParamName);

            // Example: arriving with the key set to true gives false here and hides server
            // settings; arriving with no parameters leaves them shown.
            AreServerSettingsVisible = !isNavigatedFromServerList;

            var reportParameters = new Dictionary<string, string>
            {
                {"isNavigatedFromServersListPage", isNavigatedFromServerList.ToString()}
            };

            YandexMetricaReporter.ReportEvent("Перешел в настройки", reportParameters);
            // Same rule as OnConnectedServerChanged, applied on each arrival so the flag is right
            // even if no change event fired; a null CurrentServer short-circuits to false.
            IsPersonalAccountAvailable = 
                _connectionServerManager.CurrentServer != null 
                && _connectionServerManager.CurrentServer.ServerType == ServerType.Cloud
                && !_connectionServerManager.CurrentServer.IsDemoServer;
        }

        private void OnConnectedServerChanged(object sender, IServer e)
        {
            // A disconnect (null server) or a switch to a demo or non-cloud server turns the flag
            // off.
            IsPersonalAccountAvailable = e != null
                          && e.ServerType == ServerType.Cloud
                          && !e.IsDemoServer;
        }

        private async void GoToCloudSettingsInBrowser()
        {
            try
            {
                // The scheme is prepended here, so CloudWebsite is used as a bare host; a failed
                // launch is logged and the user stays on the page.
                await Launcher.OpenAsync("https://" + _environmentService.BrandInfo.CloudWebsite);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "6b68e1ac-41cd-40b8-b1e4-ec44e782dd8c", "fail go to cloud account in browser");
            }            
        }

        private void OnServersUpdated(object sender, EventArgs e)
        {
            var servers = _serversStorage.GetAllServers().ToList();
            // Example: storage holding only demo servers gives false and hides notification
            // settings; adding one real server makes it true on the next update.
            AreNotificationsSettingsVisible = servers.Any(s => !s.IsDemoServer);
        }

        private async void ShowPushSettingsAsync()
        {
            try
            {
                await _navigationService.NavigateAsync("PushSettingsPage");
            }
            catch (Exception ex)
            {
                // This handler and ShowViewsAsync pass true as an extra LogError argument, which
                // the video, application, feedback and servers handlers do not.
                _logger.LogError(ex, "5b122b62-9ef1-407d-8ace-rrr9a83281a2",
                    "Couldn't open push settings page", true);
            }
        }

        private async void ShowViewsAsync()
        {
            try
            {
                await _navigationService.NavigateAsync("ViewsListPage");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "5b122b62-9ef1-407d-8ace-aec9a83281a2",
                    "Couldn't open views page", true);
            }
        }

        private async void ShowVideoSettingsAsync()
        {
            try
            {
                await _navigationService.NavigateAsync("VideoSettingsPage");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "7652D9A6-4CB5-41F9-8750-97161F1DDB0E", "Error while trying to show video settings page");
            }
        }

        private async void ShowApplicationSettingsAsync()
        {
            try
            {
                await _navigationService.NavigateAsync("ApplicationSettingsPage");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "CEB3CFE3-1645-495C-943E-897C7EC2CB03", "Error while trying to show application settings page");
            }
        }

        private async void ShowFeedbackSettingsAsync()
        {
            try
            {
                await _navigationService.NavigateAsync("FeedbackSettingsPage");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "71C2A765-5AB8-4A1B-9FC4-8BEA3623B1CC", "Error while trying to show feedback settings page");
            }
        }

        private async void ShowServersAsync(object obj)
        {
            try
            {
                // The servers page receives IsNavigatedFromSettingsPage set to true, the
                // counterpart of IsNavigatedFromServersParamName that Initialize reads here.
                var parameters = new NavigationParameters { { "IsNavigatedFromSettingsPage", true } };
                await _navigationService.NavigateAsync("ServersManagementPage", parameters);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "E622CDAA-F184-4D55-A926-8A0D8C06A041",
                    "error while trying to show servers from settings");
            }
        }
    }
}
