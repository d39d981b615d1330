/*
 * Drives the self-managed server editor view model as the servers list opens it. A real
 * ServersStorage and AppSettingsManager write into a per-instance temporary folder named by
 * BRIRAREL_DATA. Connection, navigation and dialogs are nested recorders: RecordingConnection
 * records or refuses connects, RecordingNavigation completes a task on each navigation, and
 * InlineDialogs runs waited work inline and completes a task on its first message. SaveAsync races
 * these tasks against a ten-second delay, which tells a finished save from an error message or a
 * hang. One test builds the real page, for which FormsStandIn installs minimal Xamarin.Forms
 * platform services and application resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.Cache;
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.GUI.Servers;
using Core.Helpers.GUI.Utils;
using Core.Helpers.GUI.Styles;
using Core.Helpers.GUI.ValueConverters;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.PushNotification;
using Core.Helpers.Services;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace Brirarel.Tests
{
    /// <summary>
    /// The self-managed server editor as the servers list opens it, saving through a real
    /// ServersStorage and AppSettingsManager in a temporary data folder. Only the connection
    /// (network), the dialogs and the navigation are stood in for.
    /// </summary>
    [Collection(ServersStorageDataFolder.Name)]
    public class ServerEditorTests : IDisposable
    {
        private const string DataVariable = "BRIRAREL_DATA";

        /// <summary>
        /// Captured before the constructor changes the variable, so Dispose can restore it;
        /// restoring null removes the variable.
        /// </summary>
        private readonly string _previousDataFolder = Environment.GetEnvironmentVariable(DataVariable);
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "brirarel-editor-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every ListLogger made by this instance appends to this list, and the tests assert that
        /// it stays empty.
        /// </summary>
        private readonly List<string> _errors = new List<string>();
        private readonly RecordingConnection _connection = new RecordingConnection();
        private readonly RecordingNavigation _navigation = new RecordingNavigation();
        private readonly InlineDialogs _dialogs = new InlineDialogs();
        /// <summary>
        /// Assigned in the constructor after the variable is set, not as a field initializer, which
        /// would run before the variable changes.
        /// </summary>
        private readonly ServersStorage _storage;
        private readonly AppSettingsManager _settings = new AppSettingsManager();

        public ServerEditorTests()
        {
            Environment.SetEnvironmentVariable(DataVariable, _dataFolder);
            _storage = new ServersStorage(new ListLogger(_errors));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DataVariable, _previousDataFolder);
            // The folder exists only if something was written. Directory.Delete throws
            // DirectoryNotFoundException when it is missing.
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
        }

        // A new system connects first and is stored only then, with the password as the server
        // checks it: the MD5 of an internal user's password, URL-encoded Base64 for a domain user.
        // The first system of an empty list is the one the app connects to on start.
        [Theory]
        [InlineData(false, "pass word!", "08275C6EAC5751EF153DE89A91031877")]
        [InlineData(true, "pass word!", "cGFzcyB3b3JkIQ%3d%3d")]
        public async Task ANewServerIsConnectedThenStoredWithThePasswordTheServerExpects(bool isActiveDirectoryUser, string typed, string stored)
        {
            // A new server that is neither being edited nor the active one.
            var editor = OpenEditor(false, NewServer(), false);
            // The storage is empty, so the editor offers this first system as the auto-connect
            // server.
            Assert.True(editor.IsAutoConnectServer);
            editor.Name = "Office";
            editor.Host = "192.0.2.10";
            editor.NetworkPort = "8080";
            editor.UserName = "operator";
            editor.IsActiveDirectoryUser = isActiveDirectoryUser;
            editor.Password = typed;

            await SaveAsync(editor);

            // A second ServersStorage reads the data back, so the checks cover what was saved and
            // not only what the first instance holds.
            var connected = Assert.Single(_connection.Connected);
            var server = Assert.Single(new ServersStorage(new ListLogger(_errors)).GetAllServers());
            Assert.Equal(connected.ServersStorageId, server.ServersStorageId);
            Assert.Equal("http://192.0.2.10:8080", server.IpAddress);
            Assert.Equal(stored, server.Password);
            Assert.Equal(isActiveDirectoryUser, server.IsActiveDirectoryUser);
            Assert.Same(connected, _connection.CurrentServer);
            // The settings hold the storage id as a string.
            Assert.Equal(server.ServersStorageId.ToString(), _settings.GetSettings().AutoConnectionServerId);
            // One navigation, to the main page, shows that the save finished by leaving the
            // editor.
            Assert.Equal("/RootPage/MainTabbedPage", Assert.Single(_navigation.Calls));
            Assert.Empty(_errors);
        }

        // A connect the server refuses stores nothing and tells the user why.
        [Fact]
        public async Task ARefusedConnectStoresNothing()
        {
            // With Refusal set, ConnectToServerAndLoadConfigAsync throws ServerConnectionException
            // carrying that state.
            _connection.Refusal = ServerConnectionState.AuthenticationError;
            var editor = OpenEditor(false, NewServer(), false);
            editor.NetworkPort = "8080";
            // The message task completes once, on the first message shown, so taking it before
            // Execute loses nothing.
            var message = _dialogs.NextMessage();

            editor.SaveServerCommand.Execute(null);

            // WhenAny hands back the message task only if a message came within ten seconds;
            // otherwise it hands back the delay and Assert.Same fails.
            Assert.Same(message, await Task.WhenAny(message, Task.Delay(10000)));
            // The user sees the refused state's localized description.
            Assert.Equal(ServerConnectionState.AuthenticationError.GetLocalizedDescription(), _dialogs.LastMessage);
            Assert.Empty(_storage.GetAllServers());
            Assert.Null(_connection.CurrentServer);
            Assert.Empty(_navigation.Calls);
        }

        // Editing shows a mask for the stored password; a rename alone is saved without
        // connecting and keeps the stored hash, even after the mask was cleared. A new password
        // has to connect again.
        [Fact]
        public async Task EditingKeepsTheStoredPasswordUnlessANewOneIsTyped()
        {
            var stored = NewServer();
            // A stored hash string; the test checks that it survives the save unchanged.
            stored.Password = "5F9706BFAF87B74CDA08AE7B830DC6D0";
            _storage.SaveServer(stored);

            var editor = OpenEditor(true, stored, false);
            // The mask is eight asterisks, not the stored hash.
            Assert.Equal("********", editor.Password);
            editor.ClearPasswordMaskCommand.Execute(null);
            Assert.Equal(string.Empty, editor.Password);
            editor.Name = "Warehouse";
            // A rename alone is not an important change, so the save below must not connect.
            Assert.False(editor.ImportantSettingsChanged);

            await SaveAsync(editor);

            Assert.Empty(_connection.Connected);
            var server = _storage.GetServer(stored.ServersStorageId);
            Assert.Equal("Warehouse", server.Name);
            Assert.Equal("5F9706BFAF87B74CDA08AE7B830DC6D0", server.Password);
            // Editing ends by going back, where a new server ends on the main page.
            Assert.Equal("back", Assert.Single(_navigation.Calls));

            var again = OpenEditor(true, server, false);
            again.Password = "secret";
            // Typing a new password marks the change as important, so its save would have to
            // connect.
            Assert.True(again.ImportantSettingsChanged);
        }

        // The page refuses an empty address or name: the field says why and Save stays disabled.
        [Fact]
        public void AnEmptyAddressOrNameIsRefusedWithItsMessage()
        {
            // Building the page needs platform services and the application's resources, which
            // Init supplies.
            FormsStandIn.Init();
            var editor = OpenEditor(false, NewServer(), false);
            editor.NetworkPort = "8080";
            var page = new SelfManagedServerEditorPage { BindingContext = editor };
            var fields = Descendants(page).OfType<InputField>().ToList();
            // The fields are taken in the order of the page's logical tree: name first, address
            // second.
            var nameField = fields[0];
            var addressField = fields[1];
            // The page has exactly one ClickableFrame, the Save button, whose IsEnabled follows
            // validation.
            var save = Descendants(page).OfType<ClickableFrame>().Single();
            Assert.True(save.IsEnabled);

            // A host of only whitespace counts as empty.
            editor.Host = " ";
            Assert.True(addressField.HasWarning);
            Assert.Equal(LocalizationResource.FieldIsRequired, addressField.Warning);
            Assert.False(save.IsEnabled);

            editor.Host = "bad host!";
            Assert.Equal(LocalizationResource.InvalidAddressError, addressField.Warning);
            Assert.False(save.IsEnabled);

            // A valid host clears the address warning, so the empty name is then the only thing
            // blocking Save.
            editor.Host = "cameras.example";
            editor.Name = "";
            Assert.False(addressField.HasWarning);
            Assert.True(nameField.HasWarning);
            Assert.Equal(LocalizationResource.FieldIsRequired, nameField.Warning);
            Assert.False(save.IsEnabled);

            editor.Name = "Office";
            Assert.True(save.IsEnabled);
        }

        private SelfManagedServerEditorVm OpenEditor(bool isForEditing, IServer server, bool isActiveServer)
        {
            var logger = new ListLogger(_errors);
            // The arguments are positional: the null fills one slot, and a real PreviewProvider
            // shares the test's logger.
            var editor = new SelfManagedServerEditorVm(_navigation, _storage, logger, _settings, _connection, _dialogs, null,
                new PreviewProvider(new CacheStorage(logger), new McHttpClient(logger), logger), new DummyPushNotificationService());
            // These keys are the navigation parameters the editor reads in Initialize.
            editor.Initialize(new NavigationParameters
            {
                { "IsForEditing", isForEditing },
                { "EditingServer", server },
                { "IsActiveServer", isActiveServer }
            });
            return editor;
        }

        /// <summary>
        /// As ServersListVm offers a new system.
        /// </summary>
        private static SelfManagedServer NewServer()
        {
            return new SelfManagedServer
            {
                IpAddress = "192.168.0.1",
                Name = "System 1",
                User = "root",
                Password = string.Empty,
                IsPushNotificationActive = true,
                ServersStorageId = Guid.NewGuid()
            };
        }

        /// <summary>
        /// The command runs on its own; it ends by leaving the page.
        /// </summary>
        private async Task SaveAsync(BaseServerEditorVm editor)
        {
            // The task is taken before Execute because each navigation replaces the pending task;
            // taken later, it could be the task for the next call.
            var left = _navigation.NextCall();
            editor.SaveServerCommand.Execute(null);
            // Navigation means the save finished, a message means the editor stopped on an error,
            // and the delay catches a hang.
            var finished = await Task.WhenAny(left, _dialogs.NextMessage(), Task.Delay(10000));
            // On failure, the assertion shows the dialog's message when one was shown.
            Assert.True(finished == left, _dialogs.LastMessage ?? "The editor did not finish saving.");
        }

        /// <summary>
        /// Walks the logical tree lazily, depth-first, yielding each parent before its children.
        /// </summary>
        private static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }

        private class RecordingConnection : IConnectionServerManager
        {
            public List<IServer> Connected { get; } = new List<IServer>();

            public IServer CurrentServer { get; set; }

            /// <summary>
            /// What the server answers other than success, if anything.
            /// </summary>
            public ServerConnectionState? Refusal { get; set; }

            public event EventHandler<IServer> ConnectedServerChanged;
            public event EventHandler<Guid> OpenCameraRequested;
            public event EventHandler<(Guid serverId, Guid channelId, DateTime timestamp)> OpenArchiveInFullScreenRequested;
            public event EventHandler<(Guid cameraId, int cellIndex)> OpenCameraInCellRequested;

            public Task ConnectToServerAndLoadConfigAsync(IServer server, CancellationToken cancellationToken)
            {
                // The method is not async, so this throws at call time; a caller that awaits the
                // call sees the exception just as it would see a faulted task.
                if (Refusal != null)
                    throw new ServerConnectionException(string.Empty, Refusal.Value);

                // Only successful connects are recorded.
                Connected.Add(server);
                return Task.CompletedTask;
            }

            public Task<IEnumerable<Core.Helpers.Profiles.Profile>> LoadProfilesAsync(IServer server) => Task.FromResult(Enumerable.Empty<Core.Helpers.Profiles.Profile>());

            public void AttachSmartAssistant(IServer server)
            {
            }

            /// <summary>
            /// Push subscribe and unsubscribe always report success.
            /// </summary>
            public Task<PushSubscriptionCommandResult> SubscribeServerToPushAsync(IServer server) => Task.FromResult(PushSubscriptionCommandResult.Success);

            public Task<PushSubscriptionCommandResult> UnsubscribeServerToPushAsync(IServer server) => Task.FromResult(PushSubscriptionCommandResult.Success);

            public void OpenCameraInFullScreen(Guid cameraId)
            {
            }

            public void OpenArchiveInFullScreen(Guid serverId, Guid channelId, DateTime timestamp)
            {
            }

            public void OpenCameraInCell(Guid cameraId, int cellIndex)
            {
            }
        }

        private class RecordingNavigation : INavigationService
        {
            /// <summary>
            /// Continuations run asynchronously, so completing the task does not run the waiting
            /// test inline inside the editor's navigation call.
            /// </summary>
            private TaskCompletionSource<bool> _next = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public List<string> Calls { get; } = new List<string>();

            public Task NextCall() => _next.Task;

            public Task<INavigationResult> NavigateAsync(string name) => Record(name);

            public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => Record(name);

            public Task<INavigationResult> GoBackAsync() => Record("back");

            public Task<INavigationResult> GoBackAsync(INavigationParameters parameters) => Record("back");

            private Task<INavigationResult> Record(string call)
            {
                Calls.Add(call);
                // The pending task is swapped for a fresh one before it is completed, so a waiter
                // that resumes and calls NextCall gets the task for the next navigation.
                var next = _next;
                _next = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                next.SetResult(true);
                // Every navigation reports success, so the editor never takes its
                // failed-navigation path.
                return Task.FromResult<INavigationResult>(new NavigationResult { Success = true });
            }
        }

        /// <summary>
        /// Runs the waited operation and its completion at once, handing back what they throw, as
        /// the waiting dialog does; records messages.
        /// </summary>
        private class InlineDialogs : ICustomDialogService
        {
            /// <summary>
            /// A one-shot task: only the first message completes it, and later messages just update
            /// LastMessage.
            /// </summary>
            private readonly TaskCompletionSource<bool> _message = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            public string LastMessage { get; private set; }

            public Task NextMessage() => _message.Task;

            public async Task ShowWaitOperationAsync(Func<CancellationToken, Task> longOperation, bool isCancellable, Func<Task> completionOperation = null)
            {
                // Nothing cancels here. An exception from the operation propagates to the caller
                // and skips the completion step.
                await longOperation(CancellationToken.None);
                if (completionOperation != null)
                    await completionOperation();
            }

            public Task ShowMessageAsync(MessageDialogType messageType, string message)
            {
                LastMessage = message;
                _message.TrySetResult(true);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Dialogs that these tests never expect throw, so any unexpected dialog fails the test
            /// instead of hanging it.
            /// </summary>
            public Task<Core.Helpers.Services.MenuItem> ShowActionSheetDialogAsync(IEnumerable<Core.Helpers.Services.MenuItem> menuItems) => throw new NotSupportedException();

            public Task<RadioButtonItem> ShowRadioButtonsDialogAsync(IEnumerable<RadioButtonItem> radioItems) => throw new NotSupportedException();

            public Task<bool> ShowConfirmAsync(string message) => throw new NotSupportedException();

            public Task<string> ShowPromptAsync(string title, string initialValue) => throw new NotSupportedException();

            public void ShowToast(string message) => throw new NotSupportedException();
        }

        private class ListLogger : ILogger
        {
            /// <summary>
            /// The list is shared with the test class and written under a lock, because logging may
            /// come from other threads.
            /// </summary>
            private readonly List<string> _errors;

            public ListLogger(List<string> errors) => _errors = errors;

            public Task PackLogsToZipFileAsync(string destinationLogFileFullName) => Task.CompletedTask;

            public void LogError(Exception ex, string typeId, string info, bool isVisibleForUser = false)
            {
                // Each error is recorded as the info text followed by the exception.
                lock (_errors)
                    _errors.Add($"{info}: {ex}");
            }

            public void LogError(string typeId, string errorMessage)
            {
                lock (_errors)
                    _errors.Add(errorMessage);
            }

            public void LogInfo(string info)
            {
            }

            public void LogSysInfo(string sysInfo)
            {
            }
        }

        /// <summary>
        /// Just enough of a platform for Xamarin.Forms to build pages without a renderer: work
        /// asked of the main thread runs at once, and the application holds the resources App.xaml
        /// merges. Test-only until the host stand-in brings the real one.
        /// </summary>
        private static class FormsStandIn
        {
            /// <summary>
            /// Platform setup is process-wide and must happen once, so the flag is checked and set
            /// under this lock.
            /// </summary>
            private static readonly object Gate = new object();
            private static bool _hasPlatform;

            public static void Init()
            {
                lock (Gate)
                {
                    if (!_hasPlatform)
                    {
                        _hasPlatform = true;
                        Device.PlatformServices = new PlatformServices();
                        DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                    }

                    // Another test may have left an application of its own current.
                    if (Application.Current?.Resources?.ContainsKey("Dark100") != true)
                    {
                        // Rebuilds the merged dictionaries when the current application lacks
                        // them; the Dark100 key serves as the sign that they are present.
                        var resources = new ResourceDictionary();
                        resources.MergedDictionaries.Add(new ColorResources());
                        resources.MergedDictionaries.Add(new TextStyles());
                        resources.MergedDictionaries.Add(new Core.Helpers.GUI.Settings.SettingsStyles());
                        resources.MergedDictionaries.Add(new ConvertersResources());
                        Application.Current = new Application { Resources = resources };
                    }
                }
            }

            private class SystemResources : ISystemResourcesProvider
            {
                public IResourceDictionary GetSystemResources() => new ResourceDictionary();
            }

            /// <summary>
            /// The timer is never enabled, so animations never tick.
            /// </summary>
            private class NoTicker : Ticker
            {
                protected override void EnableTimer()
                {
                }

                protected override void DisableTimer()
                {
                }
            }

            private class PlatformServices : IPlatformServices
            {
                /// <summary>
                /// No invoke is ever required, and BeginInvokeOnMainThread runs the action at once,
                /// so all work runs on the calling thread.
                /// </summary>
                public bool IsInvokeRequired => false;

                public string RuntimePlatform => Device.Android;

                public OSAppTheme RequestedTheme => OSAppTheme.Light;

                public void BeginInvokeOnMainThread(Action action) => action();

                public Ticker CreateTicker() => new NoTicker();

                public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

                public string GetHash(string input) => input;

                public string GetMD5Hash(string input) => input;

                public Color GetNamedColor(string name) => Color.Default;

                /// <summary>
                /// A fixed font size and native size give layout numbers to work with without a
                /// renderer.
                /// </summary>
                public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

                public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

                public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

                public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

                public void OpenUriAction(Uri uri)
                {
                }

                public void QuitApplication()
                {
                }

                /// <summary>
                /// The callback is never called, so timers never fire.
                /// </summary>
                public void StartTimer(TimeSpan interval, Func<bool> callback)
                {
                }
            }
        }
    }
}
