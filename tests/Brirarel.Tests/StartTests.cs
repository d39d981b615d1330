extern alias android;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Cache;
using Core.Helpers.GUI;
using Core.Helpers.GUI.Agreement;
using Core.Helpers.GUI.Servers;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using DryIoc;
using Prism.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AndroidApplicationManager = android::Manager.AndroidApplicationManager;
using AndroidEnvironmentService = android::Brirarel.AppEnvironment.AndroidEnvironmentService;
using BaseContentPageRenderer = android::Brirarel.GUI.Renderers.BaseContentPageRenderer;
using BrirarelApp = android::Brirarel.BrirarelApp;
using FeedbackDialogPropertiesProvider = android::Brirarel.Util.RatingReview.FeedbackDialogPropertiesProvider;
using MainActivity = android::Brirarel.MainActivity;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The app started as Android starts it, its data in a temporary folder (also the personal
    /// folder, XDG_DOCUMENTS_DIR here), its web services pointed at local addresses.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class StartTests : AppDataFolder
    {
        public StartTests() : base("brirarel-start-")
        {
        }

        // First start: the host creates the application, then the launcher activity,
        // whose OnCreate counts the start and builds the app's container from the Android part's
        // initializer. On a first run App puts the analytics agreement on screen, through the
        // Android part's page renderer, which locks the activity to portrait as the page asks.
        [Fact]
        public Task AFirstStartShowsTheAnalyticsAgreementOnTheAndroidServices() => InNewProcessStateAsync(nameof(FirstStartAsync));

        public static async Task FirstStartAsync()
        {
            StartTheApp();

            var shown = await PageOnScreenAsync(page => page is MetricaAgreementPage);

            await OnMainThreadAsync(() =>
            {
                Assert.IsType<BaseContentPageRenderer>(Platform.GetRenderer(shown));
                Assert.Equal(ScreenOrientation.Portrait, MainActivity.Instance.RequestedOrientation);
            });

            var container = App.AppContainer;
            Assert.Same(AndroidApplicationManager.Log, container.Resolve<ILogger>());
            Assert.IsType<McHttpClient>(container.Resolve<IHttpClient>());
            Assert.IsType<CacheStorage>(container.Resolve<ICacheStorage>());
            var environment = Assert.IsType<AndroidEnvironmentService>(container.Resolve<IEnvironmentService>());
            Assert.Equal("127.0.0.1:5443/signalr", environment.EnvironmentParameters.WebServicesAddresses.SmartAssistantAddress);
            Assert.Equal("http://127.0.0.1:5080/push/", environment.EnvironmentParameters.WebServicesAddresses.PushServerAddress);
            Assert.NotNull(container.Resolve<MainTabbedVm>());

            Assert.Equal(1, new FeedbackDialogPropertiesProvider(MainActivity.Instance).GetCountOfAppStart());
            Assert.False(new AppSettingsManager().GetSettings().IsFirstRun);
        }

        // A later start: the agreement was answered on the first run, so App opens
        // the server list, and the demo entry that the first start stored is still the one kept.
        [Fact]
        public async Task ALaterStartShowsTheServerListWithTheDemoServerKept()
        {
            await InNewProcessStateAsync(nameof(StartAsync));
            await InNewProcessStateAsync(nameof(LaterStartAsync));
        }

        public static async Task StartAsync()
        {
            StartTheApp();
            await PageOnScreenAsync(page => page is MetricaAgreementPage);
        }

        public static async Task LaterStartAsync()
        {
            StartTheApp();
            await PageOnScreenAsync(page => page is ServersManagementPage);

            var demoServers = App.AppContainer.Resolve<IServersStorage>().GetAllServers().Where(s => s.IsDemoServer).ToList();
            Assert.Equal(new Guid("60ebf58b-2e4c-4b94-834d-46f8f67436f7"), Assert.Single(demoServers).ServersStorageId);
        }

        private static Task InNewProcessStateAsync(string method) => HostStart.InNewProcessStateAsync(typeof(StartTests), method);
    }
}
