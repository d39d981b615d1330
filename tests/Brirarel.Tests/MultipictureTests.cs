extern alias android;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Common.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.Cache;
using Core.Helpers.Helpers;
using Core.Helpers.Logging;
using Core.Helpers.NativeMultipictureCompatibility;
using Core.Helpers.Network;
using Core.Helpers.Rebranding;
using Core.Helpers.ScrollableMultipicture;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using VideoServer;
using Xunit;
using AndroidBitmapFactory = android::Brirarel.Cache.AndroidBitmapFactory;
using AndroidRamImageCache = android::Brirarel.Cache.AndroidRamImageCache;
using AndroidRawFrameProviderFactory = android::Brirarel.Util.AndroidRawFrameProviderFactory;
using BitmapSerializer = android::Brirarel.Cache.BitmapSerializer;
using Size = Core.Helpers.Helpers.Size;

namespace Brirarel.Tests
{
    /// <summary>
    /// The scrollable multipicture (job A13) with the Android part's frame sources and bitmaps,
    /// watching the stand-in video server's cameras through a connected server.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class MultipictureTests : AppDataFolder, IAsyncLifetime
    {
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(15);

        private VideoServerHost _videoServer;

        public MultipictureTests() : base("brirarel-multipicture-")
        {
        }

        public Task InitializeAsync()
        {
            _videoServer = VideoServerHost.Start();
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            await _videoServer.DisposeAsync();
        }

        // Only the visible cells stream: their frames reach their cells, decoded to the pictures'
        // size, and the cells show as playing; scrolling moves the streams to the cells now in view.
        // A cell bound again shows its camera's last frame at once. Hiding a camera closes the gap,
        // saves the view and shows the grid anew.
        [Fact]
        public async Task OnlyVisibleCellsStreamAndHidingACameraSavesTheCompactedView()
        {
            var server = await ConnectedServerAsync();
            var channels = server.ServerConfig.ActiveChannels;
            var list = new GridView("All cameras")
            {
                GridType = GridType.List,
                Cameras = channels.Select((c, i) => (c, i)).ToDictionary(p => p.i * 2, p => p.c.CameraId)
            };
            server.Views.Add(list);

            var view = new RecordingView();
            var cache = new ImageCache<Bitmap>(new AndroidRamImageCache(),
                new DiskImageCache<Bitmap>(new BitmapSerializer(System.IO.Path.Combine(DataFolder, "previews"), RecordingView.CellSize)),
                new SilentLogger(), new Prism.Events.EventAggregator());
            var receiver = new IdlingStateFrameReceiver<Bitmap>(new SilentLogger(), view, new AndroidRawFrameProviderFactory(),
                new AndroidBitmapFactory(new ImageDataWithoutHeaderPreparer(), RecordingView.CellSize));
            var presenter = new SavingPresenter(receiver, view, cache, server, list.ViewId);
            Assert.Equal(3, presenter.CamerasCount);

            presenter.UpdateVisibleItemsInterval(0, 1);
            presenter.StartReceivingFrames();
            try
            {
                await view.WaitForFramesAsync(0, 1);
                Assert.Equal(0, view.FrameCount(2));
                Assert.Equal((64, 48), view.LastFrameSize(0));
                Assert.Equal(PlayerState.Playing, view.State(1));

                presenter.UpdateVisibleItemsInterval(2, 2);
                await view.WaitForFramesAsync(2);
                var before = (view.FrameCount(0), view.FrameCount(1));
                await Task.Delay(TimeSpan.FromSeconds(1.5));
                Assert.Equal(before, (view.FrameCount(0), view.FrameCount(1)));

                var cell = new RecordingCell();
                presenter.InitializeCell(cell, 0);
                Assert.Equal((channels[0].Name, PlayerState.Playing), (cell.Title, cell.State));
                Assert.NotNull(cell.Image);
            }
            finally
            {
                presenter.StopReceivingFrames();
            }

            presenter.RemoveCamera(0);
            Assert.Equal(1, presenter.Saves);
            Assert.Equal(new Dictionary<int, Guid> { [0] = channels[1].CameraId, [1] = channels[2].CameraId }, list.Cameras);
            Assert.Equal(2, presenter.CamerasCount);
            Assert.Equal(1, view.Reloads);
        }

        private async Task<SelfManagedServer> ConnectedServerAsync()
        {
            var logger = new SilentLogger();
            var manager = new ConnectionServerManager(new TestEnvironment(), null, logger, new McHttpClient(logger));
            var server = new SelfManagedServer
            {
                IpAddress = _videoServer.Url,
                User = "operator",
                Password = Md5Hash.GetMd5Hash("operator"),
                ServersStorageId = Guid.NewGuid()
            };
            await server.ConnectToServerAsync(manager, CancellationToken.None);
            return server;
        }

        /// <summary>The platform's part of the presenter: storing the edited view, here counted.</summary>
        private sealed class SavingPresenter : ScrollableMultipicturePresenter<Bitmap>
        {
            public SavingPresenter(IScrollableMultipictureFramesReceiver<Bitmap> receiver, IScrollableMultipictureView<Bitmap> view,
                IImageCache<Bitmap> cache, IServer server, Guid viewId)
                : base(receiver, view, cache, server, viewId, new SilentLogger(), 4)
            {
            }

            public int Saves { get; private set; }

            protected override void SaveView() => Saves++;
        }

        /// <summary>The grid as the presenter sees it: what each cell was shown.</summary>
        private sealed class RecordingView : IScrollableMultipictureView<Bitmap>
        {
            public static readonly Size CellSize = new Size(160, 120);

            private readonly ConcurrentDictionary<int, List<Bitmap>> _frames = new ConcurrentDictionary<int, List<Bitmap>>();
            private readonly ConcurrentDictionary<int, PlayerState> _states = new ConcurrentDictionary<int, PlayerState>();

            public int Reloads { get; private set; }

            public void ShowBitmap(Bitmap bitmap, int cameraIndex)
            {
                var frames = _frames.GetOrAdd(cameraIndex, i => new List<Bitmap>());
                lock (frames)
                    frames.Add(bitmap);
            }

            public void SetCellState(PlayerState cellState, int cameraIndex) => _states[cameraIndex] = cellState;

            public Size GetCellSize(int cellIndex) => CellSize;

            public void ShowFullscreenView(Guid cameraId, VideoModeTypes mode, Dictionary<Guid, RawFrame> previews, GridView grid)
            {
            }

            public void ReloadCell(int cellIndex)
            {
            }

            public void ReloadGrid() => Reloads++;

            public int FrameCount(int cell)
            {
                if (!_frames.TryGetValue(cell, out var frames))
                    return 0;
                lock (frames)
                    return frames.Count;
            }

            public (int, int) LastFrameSize(int cell)
            {
                var frames = _frames[cell];
                lock (frames)
                    return (frames.Last().Width, frames.Last().Height);
            }

            public PlayerState? State(int cell) => _states.TryGetValue(cell, out var state) ? state : (PlayerState?)null;

            public async Task WaitForFramesAsync(params int[] cells)
            {
                var deadline = DateTime.UtcNow + Patience;
                while (cells.Any(c => FrameCount(c) == 0) && DateTime.UtcNow < deadline)
                    await Task.Delay(50);
                Assert.All(cells, c => Assert.True(FrameCount(c) > 0, $"no frame reached cell {c}"));
            }
        }

        private sealed class RecordingCell : IScrollableMultipictureCell<Bitmap>
        {
            public Size Size => RecordingView.CellSize;

            public string Title { get; private set; }

            public Bitmap Image { get; private set; }

            public PlayerState? State { get; private set; }

            public void ShowImage(Bitmap bitmap) => Image = bitmap;

            public void SetTitle(string title) => Title = title;

            public void SetCellState(PlayerState cellState) => State = cellState;
        }

        private sealed class SilentLogger : ILogger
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

        private sealed class TestEnvironment : IEnvironmentService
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
