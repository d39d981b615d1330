/*
 * Bootstraps the Prism application and chooses its first screen. The base constructor has the
 * DryIoc container filled by RegisterTypes with singleton services, navigable pages, dialogs and
 * tab view models. The constructor then hooks connectivity logging and starts
 * FinishInitialization, which logs device data, migrates stored servers and makes sure the one
 * demo server entry exists. It then picks the first page in this order: the page saved in instance
 * state, the analytics agreement on first run, onboarding on the first launch of version 3.3.0,
 * and otherwise the servers list, which may carry a push message. OnSaveAppState writes the key
 * that the next start reads to restore a page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Core.Helpers.Cache;
using Core.Helpers.GUI;
using Core.Helpers.GUI.Agreement;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Notifications;
using Core.Helpers.GUI.Onboarding;
using Core.Helpers.GUI.SearchTab;
using Core.Helpers.GUI.Servers;
using Core.Helpers.GUI.Settings;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.GUI.VideoMonitoring;
using Core.Helpers.GUI.Views;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.SmartAssistant.Chat;
using Core.Helpers.Storage;
using Core.Helpers.Util.AppInstanceState;
using Core.Helpers.YandexMetrica;
using DryIoc;
using Prism;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using Sharpnado.Presentation.Forms.Effects;
using Xamarin.Essentials;
using static System.String;
using static System.Net.ServicePointManager;
using static Core.Helpers.Localization.LocalizationResource;

using Xamarin.Forms.Xaml;

namespace Core.Helpers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : PrismApplication
    {
        public const string Name = "Brirarel";
        /// <summary>
        /// Navigation key of the NavigationPage that wraps the app. It is registered under this
        /// name and is the first target FinishInitialization navigates to.
        /// </summary>
        public const string RootPage = "RootPage";

        /// <summary>
        /// Key for the class name of the page shown when state was saved. If the key is present at
        /// startup, a restore is attempted.
        /// </summary>
        private const string LastPageNameKeyInSavedInstanceState = "LastPageName";

        private readonly IInstanceState _savedInstanceState;
        /// <summary>
        /// Fixed id of the single demo server that SetDefaultDemoServer keeps. Any other server
        /// flagged as demo is deleted.
        /// </summary>
        private readonly Guid _demoServerStorageId = new Guid("60ebf58b-2e4c-4b94-834d-46f8f67436f7");

        /// <summary>
        /// Resolved at the start of FinishInitialization, before its first await, so it is set by
        /// the time the constructor returns. The catch there still uses ?. because resolving it can
        /// itself throw.
        /// </summary>
        private ILogger _logger;

        public App(IPlatformInitializer platformInitializer,
            IInstanceState savedInstanceState,
            INotificationMessage notificationMessage = null) : base(platformInitializer)
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Application
                .SetHandleControlUpdatesOnMainThread(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);

            _savedInstanceState = savedInstanceState;

            // Subscribed before FinishInitialization, and the handler writes through _logger.
            Connectivity.ConnectivityChanged += OnConnectivityChanged;

            // Async void: the constructor continues at the first await. Every failure is caught
            // and logged inside the method rather than thrown here.
            FinishInitialization(notificationMessage);
        }

        /// <summary>
        /// Assigned in RegisterTypes so code without injection can reach the container.
        /// </summary>
        public static IContainer AppContainer { get; set; }

        public void OnSaveAppState(IInstanceState instanceState)
        {
            // Walks from MainPage down to the page currently shown.
            var page = Prism.Common.PageUtilities.GetCurrentPage(MainPage);

            // Only pages whose view model implements IInstanceStateSaveAware save anything. For
            // any other page nothing is written, so the next start takes the normal route.
            if (!(page.BindingContext is IInstanceStateSaveAware pageViewModel))
            {
                return;
            }

            // The class name is used as the navigation key on restore. This works because the
            // RegisterForNavigation calls below pass no explicit name, so each page is registered
            // under its type name.
            var pageName = page.GetType().Name;
            instanceState.SetString(LastPageNameKeyInSavedInstanceState, pageName);

            pageViewModel.OnSaveInstanceState(instanceState);
        }

        protected override Rules CreateContainerRules()
        {
            // Lets disposable types be registered as transient, as pages and view models are,
            // without DryIoc throwing at registration.
            return base.CreateContainerRules()
                .WithoutThrowOnRegisteringDisposableTransient();
        }

        /// <summary>
        /// Left empty; startup navigation runs in FinishInitialization instead.
        /// </summary>
        protected override void OnInitialized()
        {
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            AppContainer = Container.GetContainer();

            // Replaces the navigation service that Prism resolves under NavigationServiceName.
            containerRegistry.Register<INavigationService, NavigationBlockingTwiceNavigationService>(NavigationServiceName);

            // Singletons: every resolution shares one instance for the life of the container.
            containerRegistry.RegisterSingleton<IAppSettingsManager, AppSettingsManager>();
            containerRegistry.RegisterSingleton<IServersStorage, ServersStorage>();
            containerRegistry.RegisterSingleton<IConnectionServerManager, ConnectionServerManager>();
            containerRegistry.RegisterSingleton<ICustomDialogService, CustomDialogService>();
            containerRegistry.RegisterSingleton<IPushNotificationsService, PushNotificationsService>();
            containerRegistry.RegisterSingleton<IPushSubscriptionExecutor, PushSubscriptionExecutor>();
            containerRegistry.RegisterSingleton<IPreviewProvider, PreviewProvider>();
            containerRegistry.RegisterSingleton<IViewsConfigManager, ViewsConfigManager>();
            containerRegistry.RegisterSingleton<ICurrentViewController, CurrentViewController>();
            containerRegistry.RegisterSingleton<IChannelTreeBuilder, ChannelTreeBuilder>();

            // The stack the later pages are pushed into.
            containerRegistry.RegisterForNavigation<Xamarin.Forms.NavigationPage>(RootPage);
            // Each page is registered under its class name, so a string such as
            // "ServersManagementPage" in FinishInitialization must match the type name exactly.
            containerRegistry.RegisterForNavigation<MetricaAgreementPage, MetricaAgreementVm>();
            containerRegistry.RegisterForNavigation<OnboardingPage, OnboardingVm>();
            containerRegistry.RegisterForNavigation<ServersManagementPage, ServersListVm>();
            containerRegistry.RegisterForNavigation<SelfManagedServerEditorPage, SelfManagedServerEditorVm>();
            containerRegistry.RegisterForNavigation<CloudServerEditorPage, CloudServerEditorVm>();
            containerRegistry.RegisterForNavigation<MainTabbedPage, MainTabbedVm>();
            containerRegistry.RegisterForNavigation<SettingsPage, SettingsVm>();
            containerRegistry.RegisterForNavigation<ViewsListPage, ViewsListVm>();
            containerRegistry.RegisterForNavigation<ViewEditorPage, ViewEditorVm>();
            containerRegistry.RegisterForNavigation<PushSettingsPage, PushSettingsVm>();
            containerRegistry.RegisterForNavigation<VideoSettingsPage, VideoSettingsVm>();
            containerRegistry.RegisterForNavigation<ApplicationSettingsPage, ApplicationSettingsVm>();
            containerRegistry.RegisterForNavigation<FeedbackSettingsPage, FeedbackSettingsVm>();
            containerRegistry.RegisterForNavigation<NotificationTreeFilter, NotificationTreeFilterVm>();
            containerRegistry.RegisterForNavigation<NotificationFilterTime, NotificationFilterTimeVm>();
            containerRegistry.RegisterForNavigation<SmartAssistantFullScreen, SmartAssistantFullScreenVm>();

            // Dialogs opened through Prism's dialog service, each paired with its view model.
            containerRegistry.RegisterDialog<MenuDialogView, MenuDialogVm>();
            containerRegistry.RegisterDialog<MessageDialogView, MessageDialogVm>();
            containerRegistry.RegisterDialog<WaitingDialogView, WaitingDialogVm>();
            containerRegistry.RegisterDialog<InputDialogView, InputDialogVm>();
            containerRegistry.RegisterDialog<RadioButtonDialog, RadioButtonDialogVm>();

            // The tabs of MainTabbedPage, each with a view model of its own.
            ViewModelLocationProvider.Register<VideoMonitoringView, VideoMonitoringVm>();
            ViewModelLocationProvider.Register<ChannelSelector, ChannelSelectorVm>();
            ViewModelLocationProvider.Register<NotificationsView, NotificationsVm>();
            ViewModelLocationProvider.Register<SettingsView, SettingsVm>();
        }

        private async void FinishInitialization(INotificationMessage notificationMessage)
        {
            try
            {
                _logger = Container.Resolve<ILogger>();
                _logger.LogSysInfo($"{AppInfo.Name}: {AppInfo.VersionString}\n\t" +
                                   $"OS: {DeviceInfo.Platform} {DeviceInfo.VersionString}\n\t" +
                                   "ModelID: " + DeviceInfo.Model + "\n\tManufacturer: " +
                                   DeviceInfo.Manufacturer + "\n\t" +
                                   $"Idiom: {DeviceInfo.Idiom}");

                _logger.LogInfo("\nAPP STARTED");

                LogCurrentConnectivityStatus();

                InitializeComponent();

                // Raises the per-host limit on concurrent HTTP connections to 512.
                DefaultConnectionLimit = 512;

                var appSettingsManager = Container.Resolve<IAppSettingsManager>();

                // This settings object is later changed on first run and saved back, so the
                // language set there is what gets applied below.
                var appSettings = appSettingsManager.GetSettings();

                DeviceDisplay.KeepScreenOn = appSettingsManager.GetSettings().WakeLock;

                var serversMigrator = Container.Resolve<IServersMigrator>();
                // Runs before any navigation, so pages only see servers in the current format.
                serversMigrator.MigrateServersFromOldFormatIfNeed();

                // Navigating to the root first makes later relative navigations push pages inside
                // this NavigationPage.
                await NavigationService.NavigateAsync(RootPage);

                // Must run before IsFirstLaunchForVersion below, which depends on the recorded
                // version history.
                VersionTracking.Track();

                SetDefaultDemoServer();

                // If the saved page is restored, startup ends here and the language and first-run
                // steps below are skipped.
                if (_savedInstanceState.ContainsKey(LastPageNameKeyInSavedInstanceState))
                {
                    var restored = await TryRestoreStateOfLastPageAsync();

                    if (restored)
                    {
                        return;
                    }
                }

                // Captured before IsFirstRun is cleared, so the agreement check further down still
                // sees the first run.
                var isFirstRun = appSettings.IsFirstRun;

                if (isFirstRun)
                {
                    // First() throws on an empty list, and the exception lands in the catch below,
                    // leaving startup without a first page.
                    var prefferedLanguage = SharedLogic.Rebranding.AvailableLanguages.First();
                    appSettings.Language = prefferedLanguage;
                    appSettings.IsFirstRun = false;

                    appSettingsManager.SaveSettings(appSettings);
                }
                var prefferredLanguage = appSettings.Language;

                LocalizationManager.Instance.SetLanguage(prefferredLanguage);

                // Если первый запуск и Яндекс.Метрика должна быть включена - диалог согласия на ее включение
                if (isFirstRun && YandexMetricaReporter.IsYandexMetricaAgreementEnabled())
                {
                     await NavigationService.NavigateAsync("MetricaAgreementPage");
                     return;
                }

                // True only on the first launch of version 3.3.0. A first run without the
                // agreement dialog can therefore still land on onboarding.
                if (VersionTracking.IsFirstLaunchForVersion("3.3.0"))
                {
                    await NavigationService.NavigateAsync("OnboardingPage");
                    return;
                }

                // The false flag tells the servers page that it was opened at startup rather than
                // from settings.
                var parameters = new NavigationParameters
                {
                    {"IsNavigatedFromSettingsPage", false }
                };

                // A push message is forwarded only when it is present and not empty.
                if (notificationMessage != null && !notificationMessage.IsEmpty)
                {
                    parameters.Add("PushNotification", notificationMessage);
                }

                await NavigationService.NavigateAsync("ServersManagementPage", parameters);
            }
            catch (Exception ex)
            {
                // After logging, no fallback navigation is attempted.
                _logger?.LogError(ex, "36bed32f-9bce-4c69-94cc-d11f79adae18",
                    "The error occurred while initializing app", true);
            }
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            LogCurrentConnectivityStatus();
        }

        private void LogCurrentConnectivityStatus()
        {
            var connectionProfiles = Connectivity.ConnectionProfiles;
            // Only full internet access counts as available; local or constrained access logs
            // false.
            var connectionAvailable = Connectivity.NetworkAccess == NetworkAccess.Internet;

            _logger.LogInfo($"ConnectivityStatusChanged:"
                            + $"\n\tConnection to internet is available = {connectionAvailable}"
                            + $"\n\tWi-Fi is active = {connectionProfiles.Contains(ConnectionProfile.WiFi)}");
        }

        private void SetDefaultDemoServer()
        {
            var storage = Container.Resolve<IServersStorage>();
            // Works on a list snapshot so servers can be removed from storage while it is
            // iterated.
            var allServers = storage.GetAllServers().ToList();

            foreach (var server in allServers)
            {
                // Drops stray demo entries. For example, a demo server saved under another id is
                // removed, while the one with _demoServerStorageId stays.
                if (server.IsDemoServer && server.ServersStorageId != _demoServerStorageId)
                {
                    storage.RemoveServer(server);
                }
            }

            // The snapshot still holds removed entries, but none of them carry the fixed id, so
            // this finds only the kept demo server.
            var demoServer = allServers.FirstOrDefault(s => s.ServersStorageId == _demoServerStorageId);
            if (demoServer != null)
            {
                return;
            }

            // Recreated whenever it is missing, such as on first run or after the user deleted it.
            var defaultDemoServer = new CloudServer
            {
                Name = DemoServerName,
                IpAddress = "https://cloud.example/api/v1/connection",
                IsSecureConnection = false,
                IsActiveDirectoryUser = false,
                IsPushNotificationActive = false,
                User = "demo.user@example.com",
                Password = "<demo-password>",
                ServersStorageId = _demoServerStorageId,
                IsDemoServer = true
            };

            storage.SaveServer(defaultDemoServer);
        }

        private async Task<bool> TryRestoreStateOfLastPageAsync()
        {
            var pageName = _savedInstanceState.GetString(LastPageNameKeyInSavedInstanceState);

            // The whole saved state is handed to the restored page so its view model can read back
            // what OnSaveInstanceState wrote.
            var navigationParameters = new NavigationParameters
            {
                {"RestoredAppInstanceState", _savedInstanceState}
            };

            var result = await NavigationService.NavigateAsync(pageName, navigationParameters);

            // A failed navigation is only logged here. The false return lets FinishInitialization
            // continue with the normal startup route.
            if (result.Success == false)
            {
                _logger.LogError(result.Exception, "9a199e7b-d4fd-47ec-95e1-ab75a0097166",
                    "App state restoring  error", true);
            }

            return result.Success;
        }
    }
}
