extern alias android;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Core.Helpers;
using Core.Helpers.GUI.VideoMonitoring;
using Core.Helpers.Helpers;
using Core.Helpers.Network;
using Core.Helpers.Storage;
using DryIoc;
using VideoServer;
using Xunit;
using CellViewHolder = android::Brirarel.UIControls.ViewHolders.ScrollableMultipictureCellViewHolder;
using GridMultipictureNativeView = android::Brirarel.Fragments.GridMultipictureNativeView;
using Resource = android::Brirarel.Resource;
using ScrollableMultipictureNativeView = android::Brirarel.Fragments.ScrollableMultipictureNativeView;
using static Brirarel.Tests.HostStart;
using static Brirarel.Tests.MonitoringJobsTests;

namespace Brirarel.Tests
{
    /// <summary>
    /// The scrollable multipicture: a view of the List grid on the monitoring tab, shown by
    /// the app's list view and its adapter, on the app started as the host starts it and connected
    /// on start to the stand-in video server.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class MultipictureTests : AppDataFolder
    {
        public MultipictureTests() : base("brirarel-multipicture-")
        {
        }

        // A local view of the List grid, made as the editor makes it, shows as the list: each item
        // on screen shows its camera's name and one after another of that camera's pictures. Hidden
        // from its menu, the first item leaves the list, and the view as stored closes the gap.
        [Fact]
        public Task EachListItemShowsItsCamerasFramesAndHidingOneSavesTheCompactedList() =>
            MonitoringJobsTests.RunAsync(typeof(MultipictureTests), nameof(ListAsync));

        public static async Task ListAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var main = await ConnectedMainPageAsync(videoServer);
            var monitoring = (VideoMonitoringVm)Tab<VideoMonitoringView>(main).BindingContext;
            await UntilAsync(() => monitoring.MultipictureView as GridMultipictureNativeView);
            var server = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer;
            var ids = server.ServerConfig.ActiveChannels.Select(c => c.CameraId).ToList();
            var list = new GridView("Yard") { GridType = GridType.List, Cameras = ids.Select((id, i) => (id, i)).ToDictionary(c => c.i * 2, c => c.id) };
            await OnMainThreadAsync(() => App.AppContainer.Resolve<IViewsConfigManager>().SaveView(list));
            var native = await UntilAsync(() => monitoring.MultipictureView as ScrollableMultipictureNativeView);

            var data = ServerData.Load(VideoServerHost.DefaultDataFolder);
            var shown = data.Channels.Where(c => ids.Contains(c.Id)).ToDictionary(c => c.Name, c => new List<byte[]>());
            for (var tries = 0; tries < 300 && shown.Values.Any(frames => frames.Count < 2); tries++)
            {
                await OnMainThreadAsync(() =>
                {
                    foreach (var item in Items(native))
                    {
                        var jpeg = new MemoryStream();
                        if ((item.FrameImage.Drawable as BitmapDrawable)?.Bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, jpeg) == true
                            && !shown[item.Title.Text].Any(frame => frame.SequenceEqual(jpeg.ToArray())))
                            shown[item.Title.Text].Add(jpeg.ToArray());
                    }
                });
                await Task.Delay(100);
            }
            Assert.Equal(3, shown.Count);
            Assert.All(shown, camera => Assert.True(camera.Value.Count >= 2
                && camera.Value.All(frame => data.Channels.Single(c => c.Name == camera.Key).Jpegs.Any(frame.SequenceEqual)), camera.Key));

            await OnMainThreadAsync(() => Items(native).First().ItemView.PerformLongClick());
            // The first item's menu: change camera, then hide camera.
            var menu = await UntilAsync(() => PopupMenu.Shown?.Menu);
            await OnMainThreadAsync(() => menu.PerformIdentifierAction(menu.GetItem(1).ItemId, 0));

            await UntilAsync(() => Items(native).Count == 2 ? native : null);
            var stored = new ServersStorage(android::Manager.AndroidApplicationManager.Log).GetServer(server.ServersStorageId).Views.Single(v => v.ViewId == list.ViewId);
            Assert.Equal(new Dictionary<int, System.Guid> { [0] = ids[1], [1] = ids[2] }, stored.Cameras);
        }

        /// <summary>The list's items on screen, in order.</summary>
        private static List<CellViewHolder> Items(ScrollableMultipictureNativeView native)
        {
            var recycler = Xamarin.Forms.Platform.Android.Platform.GetRenderer(native)?.View.FindViewById<RecyclerView>(Resource.Id.scrollable_multipicture_cameras_recycler);
            return Enumerable.Range(0, recycler?.ChildCount ?? 0).Select(i => (CellViewHolder)recycler.FindViewHolderForLayoutPosition(i)).ToList();
        }
    }
}
