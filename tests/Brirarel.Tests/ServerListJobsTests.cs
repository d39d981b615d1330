extern alias android;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.GUI;
using Core.Helpers.GUI.Agreement;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Servers;
using Core.Helpers.GUI.Utils;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using DryIoc;
using Prism.Common;
using VideoServer;
using Xamarin.Forms;
using View = Xamarin.Forms.View;
using Xunit;
using BrirarelApp = android::Brirarel.BrirarelApp;
using MainActivity = android::Brirarel.MainActivity;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The server list's jobs, each on the app started as the host starts it (after a
    /// first start that answered the agreement), driven through the pages' view models against
    /// the stand-in video server started in-process.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class ServerListJobsTests : AppDataFolder
    {
        /// <summary>
        /// The stand-in video server's certificate, in the folder the runsettings add to
        /// SSL_CERT_DIR: one file per test host, as the hub's (SmartAssistantJobsTests).
        /// </summary>
        private static readonly string CertificatePemPath = $"/tmp/brirarel-test-certs/video-server-{Environment.ProcessId}.pem";

        public ServerListJobsTests() : base("brirarel-servers-")
        {
        }

        /// <summary>
        /// Writes the video server's certificate when the test host loads this assembly, before
        /// any certificate chain is built; the fresh copies share the server's assembly and so
        /// its certificate.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void TrustTheVideoServer()
        {
            if (AssemblyLoadContext.GetLoadContext(typeof(ServerListJobsTests).Assembly) != AssemblyLoadContext.Default)
                return;
            VideoServerHost.WriteCertificatePem(CertificatePemPath);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(CertificatePemPath);
        }

        // A new self-managed server with the right password connects, is stored as the
        // auto-connect one, and the main page opens on the stand-in's channels.
        [Fact]
        public Task AddingASelfManagedServerConnectsAndOpensTheMainPage() => RunAsync(nameof(AddAndConnectAsync));

        public static async Task AddAndConnectAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var list = await ServerListAsync();

            await OnMainThreadAsync(() => list.AddServerCommand.Execute(null));
            var editor = (SelfManagedServerEditorVm)(await PageOnScreenAsync(p => p is SelfManagedServerEditorPage)).BindingContext;
            await OnMainThreadAsync(() => FillEditor(editor, videoServer, "operator"));

            await PageOnScreenAsync(p => p is MainTabbedPage);
            var current = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer;
            Assert.Equal(new[] { "Entrance", "Parking", "Warehouse" }, current.ServerConfig.ActiveChannels.Select(c => c.Name));
            var stored = Assert.Single(StoredServers());
            Assert.Equal((current.ServersStorageId, videoServer.Url), (stored.ServersStorageId, stored.IpAddress));
            Assert.Equal(stored.ServersStorageId.ToString(), new AppSettingsManager().GetSettings().AutoConnectionServerId);
        }

        // A wrong password: the refusal comes back as the message dialog, nothing is stored and
        // the app stays unconnected on the editor.
        [Fact]
        public Task AWrongPasswordShowsTheRefusalAndStoresNothing() => RunAsync(nameof(WrongPasswordAsync));

        public static async Task WrongPasswordAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var list = await ServerListAsync();

            await OnMainThreadAsync(() => list.AddServerCommand.Execute(null));
            var editor = (SelfManagedServerEditorVm)(await PageOnScreenAsync(p => p is SelfManagedServerEditorPage)).BindingContext;
            await OnMainThreadAsync(() => FillEditor(editor, videoServer, "0perator"));

            var dialog = await DialogAsync<MessageDialogView, MessageDialogVm>();
            Assert.Equal(ServerConnectionState.AuthenticationError.GetLocalizedDescription(), dialog.Message);
            Assert.Empty(StoredServers());
            Assert.Null(App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer);
            await OnMainThreadAsync(() => dialog.CloseCommand.Execute(null));
            await PageOnScreenAsync(p => p is SelfManagedServerEditorPage);
        }

        // A stored server is deleted after the user confirms, from the storage and the list.
        [Fact]
        public Task DeletingAServerRemovesItAfterTheConfirmation() => RunAsync(nameof(DeleteAsync));

        public static async Task DeleteAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            MonitoringJobsTests.StoreServer(videoServer, true, false);
            var list = await ServerListAsync();
            var item = await UntilAsync(() => list.Servers.SingleOrDefault());

            await OnMainThreadAsync(() => list.RemoveServerCommand.Execute(item));
            var confirm = await DialogAsync<MessageDialogView, MessageDialogVm>();
            Assert.True(confirm.IsYesNoStyle);
            await OnMainThreadAsync(() => confirm.YesCommand.Execute(null));

            await UntilAsync(() => list.Servers.Count == 0 ? list : null);
            Assert.Empty(StoredServers());
        }

        // A rename alone is saved without connecting and shows on the list.
        [Fact]
        public Task EditingAServersNameSavesItAndShowsItOnTheList() => RunAsync(nameof(EditNameAsync));

        public static async Task EditNameAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var server = MonitoringJobsTests.StoreServer(videoServer, true, false);
            var list = await ServerListAsync();
            var item = await UntilAsync(() => list.Servers.SingleOrDefault());

            await OnMainThreadAsync(() => list.EditServerCommand.Execute(item));
            var editor = (SelfManagedServerEditorVm)(await PageOnScreenAsync(p => p is SelfManagedServerEditorPage)).BindingContext;
            await OnMainThreadAsync(() =>
            {
                editor.Name = "Warehouse";
                editor.SaveServerCommand.Execute(null);
            });

            await PageOnScreenAsync(p => p is ServersManagementPage);
            await UntilAsync(() => list.Servers.SingleOrDefault(s => s.ServerModel.Name == "Warehouse"));
            var stored = Assert.Single(StoredServers());
            Assert.Equal((server.ServersStorageId, "Warehouse", server.Password), (stored.ServersStorageId, stored.Name, stored.Password));
            Assert.Null(App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer);
        }

        // The stored server marked auto-connect connects on start and the main page opens.
        [Fact]
        public Task TheAutoConnectServerConnectsOnStart() => RunAsync(nameof(AutoConnectAsync));

        public static async Task AutoConnectAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var server = MonitoringJobsTests.StoreServer(videoServer, true);
            StartTheApp();

            await PageOnScreenAsync(p => p is MainTabbedPage);
            var current = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer;
            Assert.Equal(server.ServersStorageId, current.ServersStorageId);
            Assert.Equal(3, current.ServerConfig.ActiveChannels.Count);
        }

        // A cloud account added in its editor connects to its two servers and the main
        // page opens on their channels merged, the one both servers report kept once; the next
        // start reconnects it without adding any, the list showing the account's preview frame.
        [Fact]
        public async Task ACloudAccountConnectsToItsServersWithTheirChannelsMergedOnce()
        {
            await using var secondSite = VideoServerHost.Start(Path.Combine(VideoServerHost.DefaultDataFolder, "second-site"));
            await using var videoServer = VideoServerHost.Start();
            videoServer.OtherServers["second-site"] = secondSite.HttpsUrl;
            Environment.SetEnvironmentVariable(BaseEnvironmentService.CloudWebsiteVariable, new Uri(videoServer.HttpsUrl).Authority);

            await InNewProcessStateAsync(nameof(FirstStartAsync));
            await InNewProcessStateAsync(nameof(AddCloudAccountAsync));
            await InNewProcessStateAsync(nameof(ReconnectCloudAccountAsync));
        }

        public static async Task AddCloudAccountAsync()
        {
            var list = await ServerListAsync();

            await OnMainThreadAsync(() => list.AddCloudServerCommand.Execute(null));
            var editor = (CloudServerEditorVm)(await PageOnScreenAsync(p => p is CloudServerEditorPage)).BindingContext;
            await OnMainThreadAsync(() =>
            {
                editor.UserName = "owner@example.com";
                editor.Password = "operator";
                editor.SaveServerCommand.Execute(null);
            });

            await PageOnScreenAsync(p => p is MainTabbedPage);
            AssertChannelsMergedOnce();
        }

        public static async Task ReconnectCloudAccountAsync()
        {
            StartTheApp();

            await PageOnScreenAsync(p => p is MainTabbedPage);
            AssertChannelsMergedOnce();
            var list = await UntilAsync(() => ((Application.Current as App)?.MainPage as NavigationPage)?.Navigation.NavigationStack
                .OfType<ServersManagementPage>().SingleOrDefault()?.BindingContext as ServersListVm);
            Assert.NotNull(Assert.Single(list.CloudServers).Preview);
        }

        private static void AssertChannelsMergedOnce()
        {
            var account = Assert.IsType<CloudServer>(App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer);
            Assert.Equal(2, account.InternalServers.Count);
            Assert.Equal(new[] { "Entrance", "Parking", "Warehouse", "Gate" }, account.ServerConfig.ActiveChannels.Select(c => c.Name));
        }

        // "Watch demo" connects the demo entry the first start stored, wherever its stored
        // address points (here the stand-in's cloud service), and opens the main page.
        [Fact]
        public Task WatchingTheDemoOpensTheMainPageOnItsChannels() => RunAsync(nameof(WatchDemoAsync));

        public static async Task WatchDemoAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var storage = new ServersStorage(AndroidLogger());
            var demo = storage.GetAllServers().Single(s => s.IsDemoServer);
            demo.IpAddress = videoServer.HttpsUrl + "/api/v1/connection";
            storage.SaveServer(demo);
            var list = await ServerListAsync();

            await OnMainThreadAsync(() => list.WatchDemoCommand.Execute(null));

            await PageOnScreenAsync(p => p is MainTabbedPage);
            var current = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer;
            Assert.Equal((demo.ServersStorageId, true), (current.ServersStorageId, current.IsDemoServer));
            Assert.Equal(new[] { "Entrance", "Parking", "Warehouse" }, current.ServerConfig.ActiveChannels.Select(c => c.Name));
        }

        // Saving and restoring the app's state: the state MainActivity saves on the
        // main page, given to a new process's MainActivity, brings back the main page for the
        // same server.
        [Fact]
        public async Task ASavedStateRestoresTheMainPageForItsServer()
        {
            await InNewProcessStateAsync(nameof(FirstStartAsync));
            await InNewProcessStateAsync(nameof(SaveStateAsync));
            await InNewProcessStateAsync(nameof(RestoreStateAsync));
        }

        public static async Task SaveStateAsync()
        {
            await AutoConnectAsync();
            var saved = new Bundle();
            await OnMainThreadAsync(() => typeof(MainActivity)
                .GetMethod("OnSaveInstanceState", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(MainActivity.Instance, new object[] { saved }));
            File.WriteAllText(SavedStatePath, Newtonsoft.Json.JsonConvert.SerializeObject(BundleValues(saved)));
        }

        public static async Task RestoreStateAsync()
        {
            var saved = new Bundle();
            var values = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.Dictionary<string, object>>(File.ReadAllText(SavedStatePath));
            foreach (var value in values)
                BundleValues(saved)[value.Key] = value.Value;
            Assert.Equal("MainTabbedPage", saved.GetString("LastPageName"));
            // Without the saved state, this start would stay on the server list.
            var settings = new AppSettingsManager();
            var appSettings = settings.GetSettings();
            appSettings.AutoConnectionServerId = null;
            settings.SaveSettings(appSettings);

            new Handler(Looper.MainLooper).Post(() =>
            {
                var application = new BrirarelApp(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                application.OnCreate();
                // What Android does when it brings the activity back after the process was killed.
                var activity = new MainActivity { Intent = new Intent(application, typeof(MainActivity)) };
                typeof(MainActivity).GetMethod("OnCreate", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(Bundle) }, null)
                    .Invoke(activity, new object[] { saved });
            });

            await PageOnScreenAsync(p => p is MainTabbedPage);
            var current = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer;
            Assert.Equal(saved.GetString("CurrentConnectionServer"), current.ServersStorageId.ToString());
        }

        private static string SavedStatePath => Path.Combine(Environment.GetEnvironmentVariable("BRIRAREL_DATA"), "saved-state.json");

        private static System.Collections.Generic.IDictionary<string, object> BundleValues(Bundle bundle) =>
            (System.Collections.Generic.IDictionary<string, object>) typeof(Bundle)
                .GetField("_values", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bundle);

        public static async Task FirstStartAsync()
        {
            StartTheApp();
            await PageOnScreenAsync(page => page is MetricaAgreementPage);
        }

        /// <summary>A first start answers the agreement; the job then runs on a later start.</summary>
        private static async Task RunAsync(string job)
        {
            await InNewProcessStateAsync(nameof(FirstStartAsync));
            await InNewProcessStateAsync(job);
        }

        private static void FillEditor(SelfManagedServerEditorVm editor, VideoServerHost videoServer, string password)
        {
            editor.Host = "127.0.0.1";
            editor.NetworkPort = new Uri(videoServer.Url).Port.ToString();
            editor.UserName = "operator";
            editor.Password = password;
            editor.SaveServerCommand.Execute(null);
        }

        private static ILogger AndroidLogger() => android::Manager.AndroidApplicationManager.Log;

        private static IServer[] StoredServers() =>
            App.AppContainer.Resolve<IServersStorage>().GetAllServers().Where(s => !s.IsDemoServer).ToArray();

        private static async Task<ServersListVm> ServerListAsync()
        {
            StartTheApp();
            return (ServersListVm)(await PageOnScreenAsync(p => p is ServersManagementPage)).BindingContext;
        }

        private static Task InNewProcessStateAsync(string method) => HostStart.InNewProcessStateAsync(typeof(ServerListJobsTests), method);
    }
}
