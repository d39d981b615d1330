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
using Android.Speech;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.GUI;
using Core.Helpers.GUI.Agreement;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.Localization;
using Core.Helpers.Network;
using Core.Helpers.Settings;
using Core.Helpers.SmartAssistant.Chat;
using Core.Helpers.SmartAssistant.Communication;
using Core.Helpers.SmartAssistant.Model;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using DryIoc;
using Plugin.CurrentActivity;
using Plugin.Media;
using Prism.Common;
using SmartAssistantHub;
using VideoServer;
using Xamarin.Forms;
using Xunit;
using BrirarelApp = android::Brirarel.BrirarelApp;
using FullscreenActivity = android::Brirarel.Controllers.FullscreenActivity;
using MainActivity = android::Brirarel.MainActivity;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The smart assistant's jobs on the app started as its host starts it, connected
    /// to the stand-in video server (its capabilities enable the assistant) and the stand-in hub.
    /// The test host trusts the hub's certificate through Brirarel.Tests.runsettings (SSL_CERT_DIR).
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class SmartAssistantJobsTests : AppDataFolder
    {
        /// <summary>
        /// The hub's certificate, in the folder the runsettings add to SSL_CERT_DIR: one file per
        /// test host, since test runs may overlap and each makes its own certificate.
        /// </summary>
        private static readonly string CertificatePemPath = $"/tmp/brirarel-test-certs/smart-assistant-hub-{Environment.ProcessId}.pem";

        /// <summary>
        /// Writes the hub's certificate when the test host loads this assembly, before any test
        /// builds a certificate chain: .NET reads the SSL_CERT_DIR folders once per process. Fresh
        /// copies of this assembly leave it alone.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void TrustTheHub()
        {
            if (AssemblyLoadContext.GetLoadContext(typeof(SmartAssistantJobsTests).Assembly) != AssemblyLoadContext.Default)
                return;
            SmartAssistantHubHost.WriteCertificatePem(CertificatePemPath);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(CertificatePemPath);
        }

        public SmartAssistantJobsTests() : base("brirarel-assistant-")
        {
        }

        // A hub that cannot be reached ends the chat's loading in the Error state rather than
        // leaving the loading indicator on.
        [Fact]
        public Task AnUnreachableHubEndsTheLoadingInError() => RunAsync(nameof(UnreachableHubAsync));

        public static async Task UnreachableHubAsync()
        {
            await (await StartHubAsync()).DisposeAsync();
            await using var videoServer = VideoServerHost.Start();
            MonitoringJobsTests.StoreServer(videoServer);
            StartTheApp();
            var main = (MainTabbedVm)(await PageOnScreenAsync(p => p is MainTabbedPage)).BindingContext;

            await OnMainThreadAsync(() => main.ShowSmartAssistantChatCommand.Execute(null));

            await UntilAsync(() => main.SmartAssistantChatVm?.RobotStatus == SmartAssistantStatus.Error
                && !main.SmartAssistantChatVm.IsLoading ? main : null);
        }

        // A typed message reaches the hub; the hub's answer is shown and both are stored.
        [Fact]
        public Task ATypedMessageIsSentAndItsAnswerShownAndStored() => RunAsync(nameof(TypedMessageAsync));

        public static async Task TypedMessageAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);

            await OnMainThreadAsync(() =>
            {
                chat.TextMessage = "What can you do?";
                chat.SendTextMessageCommand.Execute(null);
            });

            await UntilAsync(() => SentTexts(hub).Contains("What can you do?") ? hub : null);
            var answer = await UntilAsync(() => chat.Messages.OfType<MessageVm>()
                .FirstOrDefault(m => m.Author == MessageAuthor.Assistant && m.Text == "Here is what you can ask me."));
            var stored = App.AppContainer.Resolve<ISqLite>().GetSqLiteConnection().QueryScalars<string>("SELECT Text FROM MessageRowDb");
            Assert.Contains("What can you do?", stored);
            Assert.Contains(answer.Text, stored);
        }

        // "show view" with a view's name is answered with ShowView, which makes it current.
        [Fact]
        public Task AShowViewActionChangesTheCurrentView() => RunAsync(nameof(ShowViewAsync));

        public static async Task ShowViewAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);
            var views = App.AppContainer.Resolve<ICurrentViewController>();
            var other = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer.Views
                .First(v => v.ViewId != views.CurrentView?.ViewId);

            await OnMainThreadAsync(() =>
            {
                chat.TextMessage = "Show view " + other.ViewName;
                chat.SendTextMessageCommand.Execute(null);
            });

            await UntilAsync(() => views.CurrentView?.ViewId == other.ViewId ? views : null);
        }

        // A message naming a camera is answered with ShowCamera, which opens it in full screen.
        [Fact]
        public Task AMessageNamingACameraOpensItInFullScreen() => RunAsync(nameof(ShowCameraAsync));

        public static async Task ShowCameraAsync()
        {
            await using var hub = await StartHubAsync(Path.Combine(VideoServerHost.DefaultDataFolder, "channels.json"));
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);
            var entrance = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer.ServerConfig.ActiveChannels.Single(c => c.Name == "Entrance");

            await OnMainThreadAsync(() =>
            {
                chat.TextMessage = "Show camera Entrance";
                chat.SendTextMessageCommand.Execute(null);
            });

            var fullscreen = await UntilAsync(() => CrossCurrentActivity.Current.Activity as FullscreenActivity);
            Assert.Equal(entrance.CameraId.ToString(), fullscreen.Intent.GetStringExtra(FullscreenActivity.CameraIdBundleKey));
        }

        // A quick command sends its phrase.
        [Fact]
        public Task AQuickCommandSendsItsPhrase() => RunAsync(nameof(QuickCommandAsync));

        public static async Task QuickCommandAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);
            var command = chat.QuickCommandsPanelVm.NavigationQuickCommands.First();

            await OnMainThreadAsync(() => command.QuickCommand.Execute(command));

            await UntilAsync(() => SentTexts(hub).Contains(command.Text) ? hub : null);
        }

        // The phrase the device recognises is sent as a message.
        [Fact]
        public Task ARecognisedPhraseIsSent() => RunAsync(nameof(RecognisedPhraseAsync));

        public static async Task RecognisedPhraseAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);
            SpeechRecognizer.NextPhrase = "Report about the system";

            await OnMainThreadAsync(() => chat.StartPhraseRecognitionCommand.Execute(null));

            await UntilAsync(() => SentTexts(hub).Contains("Report about the system") ? hub : null);
        }

        // "clear history" in the chat menu empties the chat, the list on screen and the stored history.
        [Fact]
        public Task ClearingTheHistoryEmptiesTheChatAndTheStore() => RunAsync(nameof(ClearHistoryAsync));

        public static async Task ClearHistoryAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);
            var page = await PageOnScreenAsync(p => p is MainTabbedPage);
            var list = page.FindByName<SmartAssistantChatView>("SmartAssistantChatView").FindByName<MessagesListView>("MessagesView");

            await OnMainThreadAsync(() => chat.ShowChatMenuCommand.Execute(null));
            var menu = await DialogAsync<MenuDialogView, MenuDialogVm>();
            await OnMainThreadAsync(() => menu.SelectMenuActionCommand.Execute(menu.MenuItems.Single(i => i.Text == LocalizationResource.ClearMessagesHistory)));

            await UntilAsync(() => chat.Messages.Count == 0 ? chat : null);
            await OnMainThreadAsync(() => Assert.Empty(list.ItemsSource.Cast<object>()));
            Assert.Empty(App.AppContainer.Resolve<ISqLite>().GetSqLiteConnection().QueryScalars<string>("SELECT Text FROM MessageRowDb"));
        }

        // A question about a person is answered with OpenPhoto: the photo taken is sent and shown,
        // opens full screen when tapped, and names the person, whom ClearContext then puts aside.
        [Fact]
        public Task APhotoAskedForNamesThePersonAndClearContextPutsThemAside() => RunAsync(nameof(PersonPhotoAsync));

        public static async Task PersonPhotoAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);
            CrossMedia.NextPhoto = File.ReadAllBytes(Path.Combine(VideoServerHost.DefaultDataFolder, "frames", "parking", "0.jpg"));

            await OnMainThreadAsync(() =>
            {
                chat.TextMessage = "Who is this person?";
                chat.SendTextMessageCommand.Execute(null);
            });

            var photo = await UntilAsync(() => chat.Messages.OfType<MessageVm>().FirstOrDefault(m => m.Author == MessageAuthor.User && m.AttachedImage != null));
            await UntilAsync(() => chat.PersonContextFullName?.StartsWith("Person ") == true ? chat : null);
            await OnMainThreadAsync(() => chat.ResetPersonContextCommand.Execute(null));
            await UntilAsync(() => chat.PersonContextFullName == null ? chat : null);
            await OnMainThreadAsync(() => photo.OpenPhotoFullScreenCommand.Execute(null));
            var fullScreen = await PageOnScreenAsync(p => p is SmartAssistantFullScreen);
            Assert.Same(photo.AttachedImage, ((SmartAssistantFullScreenVm)fullScreen.BindingContext).FullSceenImage);
        }

        // Older messages than the first page come in at the top when the list shows its first one.
        [Fact]
        public async Task OlderMessagesComeInWhenTheFirstShownOneAppears()
        {
            await InNewProcessStateAsync(nameof(FirstStartAsync));
            await InNewProcessStateAsync(nameof(LongHistoryAsync));
            await InNewProcessStateAsync(nameof(OlderPageAsync));
        }

        public static async Task LongHistoryAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            await OpenChatAsync(hub, videoServer);
            var connection = App.AppContainer.Resolve<ISqLite>().GetSqLiteConnection();
            for (var i = 1; i <= 160; i++)
                connection.Execute("INSERT INTO MessageRowDb (Author, Text) VALUES (?, ?)", MessageAuthor.User, "Older message " + i);
        }

        public static async Task OlderPageAsync()
        {
            await using var hub = await StartHubAsync();
            await using var videoServer = VideoServerHost.Start();
            var (_, chat) = await OpenChatAsync(hub, videoServer);
            var page = await PageOnScreenAsync(p => p is MainTabbedPage);
            var list = page.FindByName<SmartAssistantChatView>("SmartAssistantChatView").FindByName<MessagesListView>("MessagesView");
            var stored = App.AppContainer.Resolve<ISqLite>().GetSqLiteConnection().QueryScalars<string>("SELECT Text FROM MessageRowDb ORDER BY Id");
            Assert.DoesNotContain(chat.Messages.OfType<MessageVm>(), m => m.Text == "Older message 1");

            await OnMainThreadAsync(() => ((IListViewController)list).SendCellAppearing(((ITemplatedItemsView<Cell>)list).TemplatedItems[0]));

            await UntilAsync(() => chat.Messages.Count == stored.Count ? chat : null);
            Assert.Equal(stored, chat.Messages.OfType<MessageVm>().Select(m => m.Text));
        }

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

        /// <summary>
        /// The hub, its certificate written where the runsettings let the test host trust it, and
        /// its address where the app reads it at start; it knows the cameras of channelsPath if given.
        /// </summary>
        private static async Task<SmartAssistantHubHost> StartHubAsync(string channelsPath = null)
        {
            var hub = await SmartAssistantHubHost.StartAsync(0, CertificatePemPath, channelsPath);
            Environment.SetEnvironmentVariable(BaseEnvironmentService.SmartAssistantAddressVariable, hub.Address);
            return hub;
        }

        /// <summary>
        /// Starts the app on the stored auto-connect server, taps the robot button and waits for the
        /// session's start to reach the hub, the views to be sent and the greeting to be spoken.
        /// </summary>
        private static async Task<(MainTabbedVm, SmartAssistantChatVm)> OpenChatAsync(SmartAssistantHubHost hub, VideoServerHost videoServer)
        {
            MonitoringJobsTests.StoreServer(videoServer);
            StartTheApp();
            var main = (MainTabbedVm)(await PageOnScreenAsync(p => p is MainTabbedPage)).BindingContext;

            await OnMainThreadAsync(() => main.ShowSmartAssistantChatCommand.Execute(null));

            await UntilAsync(() => SentTexts(hub).Contains("/start") && hub.Calls.Any(c => c.Method == "SendViews") ? hub : null);
            var chat = main.SmartAssistantChatVm;
            // The greeting has been answered and spoken: the assistant waits for the user.
            await UntilAsync(() => chat.Messages.OfType<MessageVm>().Any(m => m.Author == MessageAuthor.Assistant)
                && chat.RobotStatus == SmartAssistantStatus.Standby ? chat : null);
            return (main, chat);
        }

        /// <summary>The texts of the messages the hub was sent, as JSON strings are compared.</summary>
        private static string[] SentTexts(SmartAssistantHubHost hub) => hub.Calls
            .Where(c => c.Method == "SendMessageToSmartAssistant")
            .Select(c => (string)System.Text.Json.Nodes.JsonNode.Parse(c.Arguments)[0]["Text"])
            .ToArray();

        /// <summary>Runs a start in fresh copies of the assemblies, as a new process would.</summary>
        private static Task InNewProcessStateAsync(string method)
        {
            var tests = new FreshAssemblies().LoadFromAssemblyName(typeof(SmartAssistantJobsTests).Assembly.GetName());
            return (Task)tests.GetType(typeof(SmartAssistantJobsTests).FullName).GetMethod(method).Invoke(null, null);
        }

        /// <summary>
        /// Fresh copies of all but the hub's assembly: the test host trusts one certificate, made
        /// once per loaded hub assembly.
        /// </summary>
        private sealed class FreshAssemblies : AssemblyLoadContext
        {
            private readonly string _folder = Path.GetDirectoryName(typeof(SmartAssistantJobsTests).Assembly.Location);

            protected override Assembly Load(AssemblyName assemblyName)
            {
                var path = Path.Combine(_folder, assemblyName.Name + ".dll");
                return assemblyName.Name != "SmartAssistantHub" && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
            }
        }
    }
}
