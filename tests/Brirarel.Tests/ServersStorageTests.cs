/*
 * Tests the servers storage and the self-managed configuration loader without a network.
 * LoadConfigurationAsync runs the loader against AnsweringHttpClient, which returns a configex
 * answer built by ConfigurationXml or any given text, so each test controls the server's reply.
 * TestEnvironment and RecordingLogger supply the loader's other dependencies, and the logger
 * collects the errors that the storage tests require to be empty. The storage tests save servers
 * through one ServersStorage and read them back through a new one over the same data folder, which
 * BRIRAREL_DATA names for the lifetime of the test instance. The collection definition keeps these
 * tests from running in parallel, because that variable is process-wide.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Helpers;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Rebranding;
using Core.Helpers.Storage;
using Xunit;

namespace Brirarel.Tests
{
    /// <summary>
    /// The data folder is named by a process-wide environment variable, so these tests run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ServersStorageDataFolder
    {
        /// <summary>
        /// The Collection attribute on ServersStorageTests must use this same string, or the tests
        /// are no longer kept from running in parallel.
        /// </summary>
        public const string Name = "ServersStorage data folder";
    }

    [Collection(ServersStorageDataFolder.Name)]
    public class ServersStorageTests : IDisposable
    {
        /// <summary>
        /// The constructor only names the folder and never creates it; Dispose deletes it only if
        /// something has made it.
        /// </summary>
        private const string DataVariable = "BRIRAREL_DATA";
        /// <summary>
        /// In the XML, SenderId defaults to ServerId; CloudServerId replaces it for the internal
        /// server, so push lookups can tell the two servers apart.
        /// </summary>
        private static readonly Guid ConfigId = Guid.Parse("0b7e4d6a-1c2f-4e58-9a3d-6f1e2b7c8d90");
        private static readonly Guid ServerId = Guid.Parse("5d2c9e71-8a4b-4f3e-b1c6-0e7d9a2f4b13");
        private static readonly Guid CloudServerId = Guid.Parse("9e4f1a2b-3c5d-4e6f-8a7b-1c2d3e4f5a6b");
        private static readonly Guid Entrance = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001");
        private static readonly Guid Parking = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000002");
        /// <summary>
        /// Storeroom is the disabled channel and Lobby the one without AttachedToServer, so neither
        /// should become active.
        /// </summary>
        private static readonly Guid Storeroom = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000003");
        private static readonly Guid Lobby = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000004");
        private static readonly Guid Building = Guid.Parse("b0000000-0000-4000-8000-00000000000b");

        private readonly string _previousDataFolder = Environment.GetEnvironmentVariable(DataVariable);
        /// <summary>
        /// A unique folder for each test instance, so saved servers never leak between tests.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "brirarel-servers-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// xUnit creates a new instance for each test, so Errors starts empty in every test.
        /// </summary>
        private readonly RecordingLogger _logger = new RecordingLogger();

        public ServersStorageTests()
        {
            Environment.SetEnvironmentVariable(DataVariable, _dataFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DataVariable, _previousDataFolder);
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
        }

        // A configex answer as a server sends it: channels (one disabled, one not attached to the
        // server), the user's permissions, the mobile server's stream sizes and push switch, the
        // capabilities and the channel tree.
        private static string ConfigurationXml(bool mobileDevicesAllowed = true, bool mobilePushEnabled = true, bool canGetVideo = true, Guid? serverId = null) => $@"
<Configuration xmlns=""http://example.com/configuration"" Id=""{ConfigId}"" SenderId=""{serverId ?? ServerId}"" ServerVersion=""3.2.0"">
  <Channels>
    <Channel AttachedToServer=""true"" Id=""{Entrance}"" Name=""Entrance"" IsDisabled=""false"" IsSoundOn=""true"" AllowedRealtime=""true""
             IsArchivingEnabled=""true"" AllowedArchive=""true"" IsPtzOn=""true"" IsFaceAnalystEnabled=""true"">
      <Streams>
        <Stream StreamType=""Main"" StreamFormat=""H264"" />
        <Stream StreamType=""Alternative"" StreamFormat=""MJPEG"" />
      </Streams>
    </Channel>
    <Channel AttachedToServer=""true"" Id=""{Parking}"" Name=""Parking"" IsDisabled=""false"" IsSoundOn=""false"" AllowedRealtime=""true""
             IsArchivingEnabled=""false"" AllowedArchive=""true"" IsPtzOn=""false"" />
    <Channel AttachedToServer=""true"" Id=""{Storeroom}"" Name=""Storeroom"" IsDisabled=""true"" IsSoundOn=""false"" AllowedRealtime=""true""
             IsArchivingEnabled=""true"" AllowedArchive=""true"" IsPtzOn=""false"" />
    <Channel Id=""{Lobby}"" Name=""Lobby"" IsDisabled=""false"" IsSoundOn=""false"" AllowedRealtime=""true""
             IsArchivingEnabled=""true"" AllowedArchive=""true"" IsPtzOn=""false"" />
  </Channels>
  <UserGroup>
    <CanPTZ>true</CanPTZ>
    <CanReceiveSound>true</CanReceiveSound>
    <CanReceiveMobilePush>true</CanReceiveMobilePush>
    <CanRunUserScenarios>false</CanRunUserScenarios>
    <CanAccessEditingAnalystPluginsInClient>true</CanAccessEditingAnalystPluginsInClient>
    <CanGetTranscodedVideoFromMobileServer>{canGetVideo.ToString().ToLowerInvariant()}</CanGetTranscodedVideoFromMobileServer>
  </UserGroup>
  <MobileServerInfo IsEnabled=""{mobileDevicesAllowed.ToString().ToLowerInvariant()}"" IsMobilePushEnabled=""{mobilePushEnabled.ToString().ToLowerInvariant()}"">
    <StreamsInfo>
      <Resolution Type=""High"" IsEnabled=""true"" Width=""1920"" Height=""1080"" />
      <Resolution Type=""Middle"" IsEnabled=""true"" Width=""640"" Height=""360"" />
      <Resolution Type=""Low"" IsEnabled=""false"" Width=""160"" Height=""90"" />
    </StreamsInfo>
  </MobileServerInfo>
  <MobileDevicesCapabilities>
    <Profiles>true</Profiles>
    <SmartAssistant>true</SmartAssistant>
  </MobileDevicesCapabilities>
  <RootSecurityObject>
    <ChildSecurityObjects>
      <SecObjectInfo Name=""Building"" Id=""{Building}"">
        <ChildSecurityObjects />
        <ChildChannels>
          <ChannelId>{Entrance}</ChannelId>
          <ChannelId>{Parking}</ChannelId>
        </ChildChannels>
      </SecObjectInfo>
    </ChildSecurityObjects>
    <ChildChannels />
  </RootSecurityObject>
</Configuration>";

        [Fact]
        public async Task ConnectFillsTheServerConfigFromTheConfigurationXml()
        {
            // Every call gives a fresh ServersStorageId, so servers made here never collide in
            // storage.
            var server = NewServer("http://192.0.2.10:8080", "operator");

            // The request reaches only the stub client, which also checks that it goes to
            // configex.
            var state = await LoadConfigurationAsync(server, ConfigurationXml());

            Assert.Equal(ServerConnectionState.Success, state);
            var config = server.ServerConfig;
            Assert.Equal(ConfigId, config.ConfigId);
            Assert.Equal(ServerId, config.ServerId);
            Assert.Equal(new Version(3, 2, 0), config.VersionOfServer);

            // Only channels attached to the server and enabled are active, in configuration order.
            Assert.Equal(new[] { Entrance, Parking }, config.ActiveChannels.Select(c => c.CameraId));
            // Of the four channels, Storeroom is dropped for IsDisabled and Lobby for lacking
            // AttachedToServer, leaving Entrance at index 0.
            var entrance = config.ActiveChannels[0];
            Assert.Equal("Entrance", entrance.Name);
            Assert.True(entrance.IsPtzEnabled && entrance.IsSoundEnabled && entrance.IsArchiveEnabled);
            Assert.Equal(Common.Helpers.VideoStreamFormat.H264, entrance.MainStreamFormat);
            Assert.Equal(Common.Helpers.VideoStreamFormat.MJPEG, entrance.AlternativeStreamFormat);
            // Parking has IsArchivingEnabled false, so its archive flag is off even though
            // AllowedArchive is true.
            Assert.False(config.ActiveChannels[1].IsArchiveEnabled);
            // Each channel keeps the address of the server that loaded it, which the cloud case
            // below relies on.
            Assert.Equal(server.IpAddress, entrance.GetServerConnectionParams().Url);

            var features = config.EnabledFeatures;
            Assert.True(features.CanPtz);
            Assert.True(features.CanReceiveSound);
            Assert.True(features.CanReceivePush);
            Assert.False(features.CanRunUserScenarios);
            Assert.True(features.IsAnyFacesModuleEnabled);
            // Profiles and SmartAssistant under MobileDevicesCapabilities are both true in the
            // answer.
            Assert.True(features.IsProfilesSupported);
            Assert.True(features.IsSmartAssistantSupported);

            Assert.Equal((1920, 1080), (config.HighResolution.Width, config.HighResolution.Height));
            Assert.Equal((640, 360), (config.MiddleResolution.Width, config.MiddleResolution.Height));
            // Low is disabled in StreamsInfo, and the test expects the middle resolution object
            // itself in its place, not a copy.
            Assert.Same(config.MiddleResolution, config.LowResolution);

            // The root has one child object, Building, whose ChildChannels list Entrance, then
            // Parking.
            var building = Assert.Single(config.SecObjectInfo.Children);
            Assert.Equal("Building", building.Item.Name);
            Assert.Equal(new[] { Entrance, Parking }, building.Children.Select(n => n.Item.Id));
        }

        [Fact]
        public async Task ConnectReportsWhatTheConfigurationDenies()
        {
            var pushOff = NewServer("http://192.0.2.10:8080", "operator");
            // With push off on the mobile server the connection still succeeds; only the push
            // feature is cleared.
            Assert.Equal(ServerConnectionState.Success, await LoadConfigurationAsync(pushOff, ConfigurationXml(mobilePushEnabled: false)));
            Assert.False(pushOff.ServerConfig.EnabledFeatures.CanReceivePush);

            // Each denial uses a fresh server, so nothing from an earlier load is carried into the
            // next.
            Assert.Equal(ServerConnectionState.MobileDevicesAreNotAllowed,
                await LoadConfigurationAsync(NewServer("http://192.0.2.10:8080", "operator"), ConfigurationXml(mobileDevicesAllowed: false)));
            // CanGetTranscodedVideoFromMobileServer set to false is expected to give
            // NoRightsToConnect.
            Assert.Equal(ServerConnectionState.NoRightsToConnect,
                await LoadConfigurationAsync(NewServer("http://192.0.2.10:8080", "operator"), ConfigurationXml(canGetVideo: false)));
            // A plain-text answer instead of XML is expected to give AuthenticationError.
            Assert.Equal(ServerConnectionState.AuthenticationError,
                await LoadConfigurationAsync(NewServer("http://192.0.2.10:8080", "operator"), "Incorrect login and/or password"));
        }

        // What the server list, the views and push handling read back after a restart: both kinds
        // of server, each with its views, last view and last loaded configuration, and channels
        // that still know which server plays them.
        [Fact]
        public async Task ServersKeepTheirViewsAndConfigurationInANewStorage()
        {
            var selfManaged = NewServer("http://192.0.2.10:8080", "operator");
            await LoadConfigurationAsync(selfManaged, ConfigurationXml());
            // Positions 0 and 2 of a four-cell grid; the gap at position 1 must survive the round
            // trip.
            var ownView = new GridView("Gates") { GridType = GridType.Four, Cameras = { { 0, Entrance }, { 2, Parking } } };
            // A server view in list form, to check that IsServerView and the list grid type are
            // both stored.
            var serverView = new GridView("From server") { GridType = GridType.List, IsServerView = true, Cameras = { { 0, Parking } } };
            selfManaged.Views.AddRange(new[] { ownView, serverView });
            // The second view is made the last one, so a reload that falls back to the first view
            // would fail.
            selfManaged.LastViewId = serverView.ViewId;

            // Loaded with CloudServerId as its SenderId, so its config differs from the
            // self-managed one.
            var internalServer = NewServer("https://198.51.100.7:18080", "cloud-login");
            await LoadConfigurationAsync(internalServer, ConfigurationXml(serverId: CloudServerId));
            var cloud = new CloudServer
            {
                ServersStorageId = Guid.NewGuid(),
                IpAddress = "https://cloud.example/api/v1/connection",
                Name = "user@example.com",
                User = "user@example.com",
                Password = "secret",
                IsPushNotificationActive = true
            };
            // As CloudServer.Connect leaves it: the internal server's channels shared by the account.
            cloud.InternalServers.Add(internalServer);
            // The cloud config holds the same channel objects as the internal server's, and the
            // checks after reload expect that sharing to be rebuilt.
            cloud.ServerConfig.ActiveChannels.AddRange(internalServer.ServerConfig.ActiveChannels);
            cloud.ServerConfig.EnabledFeatures.CanReceivePush = true;

            var storage = new ServersStorage(_logger);
            storage.SaveServer(selfManaged);
            storage.SaveServer(cloud);

            // A second instance over the same folder, as after a restart, so the checks cover what
            // was written, not objects held by the first instance.
            var restored = new ServersStorage(_logger);

            var servers = restored.GetAllServers().ToList();
            Assert.Equal(2, servers.Count);
            var restoredSelfManaged = Assert.IsType<SelfManagedServer>(restored.GetServer(selfManaged.ServersStorageId));
            Assert.Equal(ServerType.SelfManaged, restoredSelfManaged.ServerType);
            Assert.Equal("192.0.2.10", restoredSelfManaged.Host);
            Assert.Equal("8080", restoredSelfManaged.NetworkPort);
            Assert.Equal(selfManaged.Password, restoredSelfManaged.Password);
            Assert.Equal(new[] { "Gates", "From server" }, restoredSelfManaged.Views.Select(v => v.ViewName));
            Assert.Equal(ownView.ViewId, restoredSelfManaged.Views[0].ViewId);
            Assert.Equal(GridType.Four, restoredSelfManaged.Views[0].GridType);
            Assert.Equal(ownView.Cameras, restoredSelfManaged.Views[0].Cameras);
            // GridType.List is expected to make the view report IsListView.
            Assert.True(restoredSelfManaged.Views[1].IsServerView && restoredSelfManaged.Views[1].IsListView);
            Assert.Equal(serverView.ViewId, restoredSelfManaged.LastViewId);

            var config = restoredSelfManaged.ServerConfig;
            Assert.Equal(ServerId, config.ServerId);
            Assert.Equal(new Version(3, 2, 0), config.VersionOfServer);
            Assert.True(config.EnabledFeatures.CanReceivePush && config.EnabledFeatures.IsProfilesSupported);
            Assert.Equal((1920, 1080), (config.HighResolution.Width, config.HighResolution.Height));
            Assert.Equal(new[] { Entrance, Parking }, config.ActiveChannels.Select(c => c.CameraId));
            Assert.Equal(selfManaged.IpAddress, config.ActiveChannels[0].GetServerConnectionParams().Url);
            var building = Assert.Single(config.SecObjectInfo.Children);
            Assert.Equal(new[] { Entrance, Parking }, building.Children.Select(n => n.Item.Id));
            // Entrance sits under Building, which sits under the root, and the test expects a
            // depth of 2.
            Assert.Equal(2, building.Children[0].CalculateDepth());

            var restoredCloud = Assert.IsType<CloudServer>(restored.GetServer(cloud.ServersStorageId));
            Assert.Equal(ServerType.Cloud, restoredCloud.ServerType);
            Assert.Equal("secret", restoredCloud.Password);
            var restoredInternal = Assert.Single(restoredCloud.InternalServers);
            // After reload, the cloud's channel and its internal server's channel must be one
            // object, not equal copies.
            Assert.Same(restoredInternal.ServerConfig.ActiveChannels[0], restoredCloud.ServerConfig.ActiveChannels[0]);
            Assert.Equal(internalServer.IpAddress, restoredCloud.ServerConfig.ActiveChannels[0].GetServerConnectionParams().Url);

            // A push names the server by its ServerId, a cloud account through its internal server;
            // with a user name both must match.
            Assert.Same(restoredSelfManaged, restored.GetServerByServerId(ServerId));
            Assert.Same(restoredCloud, restored.GetServerByServerId(CloudServerId));
            // Passing true returns the internal server itself rather than the cloud account that
            // holds it.
            Assert.Same(restoredInternal, restored.GetServerByServerId(CloudServerId, true));
            Assert.Same(restoredSelfManaged, restored.FindServer(ServerId, "operator"));
            Assert.Same(restoredCloud, restored.FindServer(CloudServerId, "cloud-login"));
            // The right ServerId with another user's name finds nothing.
            Assert.Null(restored.FindServer(CloudServerId, "operator"));
            // Any error logged while saving or loading fails the test.
            Assert.Empty(_logger.Errors);
        }

        [Fact]
        public void SavingAndRemovingRaiseServersUpdatedAndLast()
        {
            var storage = new ServersStorage(_logger);
            var updates = 0;
            // Counts every raise of the event; the handler is attached before the first save.
            storage.ServersUpdated += (sender, e) => updates++;
            var first = NewServer("http://192.0.2.10:8080", "operator");
            var second = NewServer("http://192.0.2.20:8080", "operator");

            storage.SaveServer(first);
            storage.SaveServer(second);
            // The copy keeps first's ServersStorageId, so saving it replaces first instead of
            // adding a third server, yet still raises the event, bringing the count to 3.
            var renamed = (SelfManagedServer)first.GetServerCopy();
            renamed.Name = "Renamed";
            storage.SaveServer(renamed);
            Assert.Equal(3, updates);

            storage.RemoveServer(second);
            Assert.Equal(4, updates);
            // Removing a server that is already gone raises nothing, so the count stays at 4.
            storage.RemoveServer(second);
            Assert.Equal(4, updates);

            // A new storage reads back only the renamed first server, under its original id.
            var restored = new ServersStorage(_logger).GetAllServers().ToList();
            Assert.Equal("Renamed", Assert.Single(restored).Name);
            Assert.Equal(first.ServersStorageId, restored[0].ServersStorageId);
            Assert.Empty(_logger.Errors);
        }

        private static SelfManagedServer NewServer(string address, string user)
        {
            return new SelfManagedServer
            {
                ServersStorageId = Guid.NewGuid(),
                IpAddress = address,
                Name = "Office",
                User = user,
                Password = "5F9706BFAF87B74CDA08AE7B830DC6D0",
                IsPushNotificationActive = true
            };
        }

        private Task<ServerConnectionState> LoadConfigurationAsync(IServer server, string answer)
        {
            // A new loader for each call over a client fixed to one answer, so calls share no
            // state apart from the logger.
            var loader = new SelfManagedServerConfigLoader(new AnsweringHttpClient(answer), _logger, new TestEnvironment());
            return loader.ConnectToServerAndLoadConfigAsync(server, CancellationToken.None);
        }

        /// <summary>
        /// Answers every request with one text, as a server would answer configex.
        /// </summary>
        private class AnsweringHttpClient : IHttpClient
        {
            private readonly string _answer;

            public AnsweringHttpClient(string answer)
            {
                _answer = answer;
            }

            public bool WasConnectedWithSsl => false;

            public string SslAddress => null;

            public Task<string> GetStringAsync(string url, string login, string password, bool isActiveDirectory, MimeType mimeType = MimeType.NotSpecified)
            {
                // Fails the test if the loader asks for anything other than configex; the
                // credentials are ignored.
                Assert.Contains("/configex?", url);
                return Task.FromResult(_answer);
            }

            public Task<byte[]> GetDataAsync(string url, string login, string password, bool isActiveDirectory)
            {
                // Any call throws, failing the test that made it.
                throw new NotSupportedException();
            }
        }

        private class TestEnvironment : IEnvironmentService
        {
            /// <summary>
            /// Null parameters and brand info; these tests only pass while the loader does not read
            /// them.
            /// </summary>
            public EnvironmentParameters EnvironmentParameters => null;

            public IRebranding BrandInfo => null;

            public string SessionId => "test-session";

            /// <summary>
            /// The temp folder, not the test's data folder, so nothing here is removed by Dispose.
            /// </summary>
            public string AppFolderPath => Path.GetTempPath();

            public DeviceInfo DeviceInfo { get; } = new DeviceInfo(Guid.NewGuid(), "test", "Test");

            public void CreateAppFilesFolderIfNotExist()
            {
            }
        }

        private class RecordingLogger : ILogger
        {
            /// <summary>
            /// Collected messages, which the storage tests require to be empty.
            /// </summary>
            public List<string> Errors { get; } = new List<string>();

            public Task PackLogsToZipFileAsync(string destinationLogFileFullName) => Task.CompletedTask;

            /// <summary>
            /// Keeps both the info and the exception text, so a failed Assert.Empty shows what went
            /// wrong.
            /// </summary>
            public void LogError(Exception ex, string typeId, string info, bool criticalError = false) => Errors.Add($"{info}: {ex}");

            public void LogError(string typeId, string errorMessage) => Errors.Add(errorMessage);

            /// <summary>
            /// Info and system messages are dropped; only errors matter to the tests.
            /// </summary>
            public void LogInfo(string info)
            {
            }

            public void LogSysInfo(string sysInfo)
            {
            }
        }
    }
}
