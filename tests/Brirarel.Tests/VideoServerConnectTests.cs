using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Common.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.ArchiveTimeline.ArchiveFragments;
using Core.Helpers.Helpers;
using Core.Helpers.Logging;
using Core.Helpers.Network;
using Core.Helpers.Profiles;
using Core.Helpers.Rebranding;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using VideoServer;
using Xunit;

namespace Brirarel.Tests
{
    /// <summary>
    /// Connecting to a self-managed server the way SelfManagedServer does it, through
    /// ConnectionServerManager and its SelfManagedServerConfigLoader, against the stand-in video
    /// server started in-process on a free loopback port with its shipped data.
    /// </summary>
    public class VideoServerConnectTests : IAsyncLifetime
    {
        private static readonly Guid Entrance = new Guid("5a9e8683-2899-4ceb-85ce-7624f13d4635");
        private static readonly Guid Warehouse = new Guid("3b6d3bf1-5662-4f25-b8c2-8ccfc156d9a1");
        private static readonly Guid Parking = new Guid("c8bd9c95-d06e-4397-9c32-6fdd908cc37d");

        private VideoServerHost _videoServer;

        public Task InitializeAsync()
        {
            _videoServer = VideoServerHost.Start();
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            await _videoServer.DisposeAsync();
        }

        // With the password stored as the editor stores it (MD5 for an internal user, URL-encoded
        // Base64 for a domain user) the configuration fills the server: ids, the enabled channels
        // in order with this user's rights, stream formats and scenarios, the group's features, the
        // resolutions and the channel tree; the server's views load as profiles.
        [Fact]
        public async Task RightCredentialsFillTheServersConfiguration()
        {
            var manager = NewManager();
            var server = NewServer("operator", Md5Hash.GetMd5Hash("operator"), false);
            await server.ConnectToServerAsync(manager, CancellationToken.None);

            var config = server.ServerConfig;
            Assert.Equal(new Guid("ad48bb97-38ce-4b4c-bf4c-215adb8b806b"), config.ServerId);
            Assert.Equal(new Version(3, 2, 0), config.VersionOfServer);
            Assert.Equal(new[] { "Entrance", "Parking", "Warehouse" }, config.ActiveChannels.Select(c => c.Name));
            var entrance = config.ActiveChannels[0];
            Assert.Equal((VideoStreamFormat.H264, VideoStreamFormat.MJPEG), (entrance.MainStreamFormat, entrance.AlternativeStreamFormat));
            Assert.True(entrance.IsArchiveEnabled && entrance.AllowedRealtime && entrance.IsSoundEnabled && entrance.IsPtzEnabled);
            Assert.Equal(new[] { "Open the gate", "Lights on" }, entrance.UserScenarios.Select(s => s.Name));
            Assert.False(config.ActiveChannels[2].IsArchiveEnabled);
            Assert.False(config.EnabledFeatures.CanPtz);
            Assert.True(config.EnabledFeatures.CanReceiveSound && config.EnabledFeatures.CanReceivePush && config.EnabledFeatures.IsProfilesSupported);
            Assert.Equal((640, 360), (config.MiddleResolution.Width, config.MiddleResolution.Height));
            Assert.Equal(new[] { "Building A", "Outdoor" }, config.SecObjectInfo.Children.Select(n => n.Item.Name));
            Assert.Equal(new[] { Entrance, Warehouse }, config.SecObjectInfo.Children[0].Children.Select(n => n.Item.Id));

            var profiles = (await manager.LoadProfilesAsync(server)).ToList();
            Assert.Equal(new[] { "All cameras", "Entrance" }, profiles.Select(p => p.Name));
            Assert.Equal(Entrance, profiles[1].Cameras[0]);
            // A view becomes the app's grid that holds all its cells: a 2x4 one, eight.
            Assert.Equal((GridType.Four, GridType.Eight), (profiles[0].ServerGridType.ConvertToGridType(), ServerGridTypes.GridType2X4.ConvertToGridType()));

            var domainUser = NewServer("ivanov", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes("Secret+1/2="))), true);
            await domainUser.ConnectToServerAsync(manager, CancellationToken.None);
            Assert.Equal(3, domainUser.ServerConfig.ActiveChannels.Count);
        }

        // A wrong password, a blocked user and a group without the mobile right are refused with
        // the state the connect dialog explains.
        [Fact]
        public async Task RefusedCredentialsReportTheRefusal()
        {
            var manager = NewManager();
            async Task<ServerConnectionState> Refusal(string user, string password, bool domain = false)
            {
                var server = NewServer(user, password, domain);
                var refusal = await Assert.ThrowsAsync<ServerConnectionException>(() => server.ConnectToServerAsync(manager, CancellationToken.None));
                return refusal.ConnectionState;
            }

            Assert.Equal(ServerConnectionState.AuthenticationError, await Refusal("operator", Md5Hash.GetMd5Hash("0perator")));
            Assert.Equal(ServerConnectionState.AuthenticationError, await Refusal("ivanov", HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes("Secret+1/3="))), true));
            Assert.Equal(ServerConnectionState.UserBlocked, await Refusal("former", Md5Hash.GetMd5Hash("former")));
            Assert.Equal(ServerConnectionState.NoRightsToConnect, await Refusal("guest", Md5Hash.GetMd5Hash("guest")));
        }

        // The timeline's fetcher asks for a day's archive fragments in the server's layout under any
        // culture: under the Persian calendar it still gets yesterday's recording of Parking.
        [Fact]
        public async Task ArchiveFragmentsAreAskedForInTheServersLayoutUnderAnyCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fa-IR");
            try
            {
                var parameters = new ArchiveFragmentsRequestParameters
                {
                    ServerUrl = _videoServer.Url, Login = "operator", Password = Md5Hash.GetMd5Hash("operator"), UserType = "Internal", ChannelId = Parking
                };
                var day = DateTime.UtcNow.Date.AddDays(-1);

                var list = await new ArchiveFragmentsFetcher(parameters, new McHttpClient(new TestLogger())).GetArchiveFragmentsAsync(day, day.AddDays(1), DateTime.UtcNow);

                var fragment = Assert.Single(list.Fragments);
                Assert.Equal((day.AddHours(6), day.AddHours(22)), (fragment.FromTime.ToUniversalTime(), fragment.ToTime.ToUniversalTime()));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        private ConnectionServerManager NewManager()
        {
            var logger = new TestLogger();
            return new ConnectionServerManager(new TestEnvironment(), null, logger, new McHttpClient(logger));
        }

        private SelfManagedServer NewServer(string user, string password, bool domain)
        {
            return new SelfManagedServer
            {
                IpAddress = _videoServer.Url,
                User = user,
                Password = password,
                IsActiveDirectoryUser = domain,
                ServersStorageId = Guid.NewGuid()
            };
        }

        private class TestLogger : ILogger
        {
            public Task PackLogsToZipFileAsync(string destinationLogFileFullName) => Task.CompletedTask;

            public void LogError(Exception ex, string typeId, string info, bool isVisibleForUser = false)
            {
            }

            public void LogError(string typeId, string errorMessage)
            {
            }

            public void LogInfo(string info)
            {
            }

            public void LogSysInfo(string sysInfo)
            {
            }
        }

        /// <summary>
        /// The session and device the app's environment service gives the requests.
        /// </summary>
        private class TestEnvironment : IEnvironmentService
        {
            public EnvironmentParameters EnvironmentParameters { get; } = new EnvironmentParameters();

            public IRebranding BrandInfo { get; } = new BrirarelRebranding();

            public string SessionId { get; } = Guid.NewGuid().ToString();

            public string AppFolderPath => System.IO.Path.GetTempPath();

            public DeviceInfo DeviceInfo { get; } = new DeviceInfo(Guid.NewGuid(), "test", "Android");

            public void CreateAppFilesFolderIfNotExist()
            {
            }
        }
    }
}
