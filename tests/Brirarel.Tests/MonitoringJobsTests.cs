extern alias android;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Core.Helpers;
using Core.Helpers.AppEnvironment;
using Core.Helpers.GUI;
using Core.Helpers.GUI.SearchTab;
using Core.Helpers.GUI.Settings;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.GUI.VideoMonitoring;
using Core.Helpers.GUI.Views;
using Core.Helpers.Network;
using Core.Helpers.Settings;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using DryIoc;
using Plugin.CurrentActivity;
using Prism.Common;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using VideoServer;
using Xamarin.Forms;
using Xunit;
using BrirarelApp = android::Brirarel.BrirarelApp;
using FullscreenActivity = android::Brirarel.Controllers.FullscreenActivity;
using GridMultipictureNativeView = android::Brirarel.Fragments.GridMultipictureNativeView;
using MainActivity = android::Brirarel.MainActivity;
using MultipictureCell = android::Brirarel.Views.Multipicture.MultipictureCell;
using Path = System.IO.Path;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The main screen's jobs, each on the app started as the host starts it and
    /// connected on start to the stand-in video server, driven through the tabs' view models.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class MonitoringJobsTests : AppDataFolder
    {
        public MonitoringJobsTests() : base("brirarel-monitoring-")
        {
        }

        // After the connect the monitoring tab shows the server's current view as the
        // native grid, and every camera's cell shows frames from the stand-in's live stream, one
        // after another (MultipictureTests covers a view of the List grid).
        [Fact]
        public Task TheMonitoringTabsCellsShowTheCamerasLiveFrames() => RunAsync(nameof(MonitoringFramesAsync));

        public static async Task MonitoringFramesAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var main = await ConnectedMainPageAsync(videoServer);
            var monitoring = (VideoMonitoringVm)Tab<VideoMonitoringView>(main).BindingContext;
            var native = await UntilAsync(() => monitoring.MultipictureView as GridMultipictureNativeView);

            var channels = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer.ServerConfig.ActiveChannels.Select(c => c.CameraId);
            var shown = channels.ToDictionary(id => id, id => new List<Bitmap>());
            for (var tries = 0; tries < 300 && shown.Values.Any(frames => frames.Count < 2); tries++)
            {
                await OnMainThreadAsync(() =>
                {
                    var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(native);
                    foreach (var cell in Cells(renderer?.View).Where(c => shown.ContainsKey(c.CameraId)))
                    {
                        var bitmap = (cell.Frame.Drawable as BitmapDrawable)?.Bitmap;
                        if (bitmap != null && !shown[cell.CameraId].Contains(bitmap))
                            shown[cell.CameraId].Add(bitmap);
                    }
                });
                await Task.Delay(100);
            }
            Assert.Equal(3, shown.Count);
            Assert.All(shown.Values, frames => Assert.True(frames.Count >= 2));
        }

        // Server views are read-only, so a local view is made as the editor makes it;
        // its first cell dragged onto its third swaps their cameras, and the server's view as
        // stored, read again as a later start reads it, holds the two channels swapped.
        [Fact]
        public Task SwappingTwoCellsIsSavedInTheServersView() => RunAsync(nameof(SwapCellsAsync));

        public static async Task SwapCellsAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var main = await ConnectedMainPageAsync(videoServer);
            var monitoring = (VideoMonitoringVm)Tab<VideoMonitoringView>(main).BindingContext;
            await UntilAsync(() => monitoring.MultipictureView as GridMultipictureNativeView);
            var server = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer;
            var ids = server.ServerConfig.ActiveChannels.Select(c => c.CameraId).Reverse().ToList();
            var yard = new GridView("Yard") { GridType = Core.Helpers.Helpers.GridType.Four, Cameras = ids.Select((id, i) => (id, i)).ToDictionary(c => c.i, c => c.id) };
            await OnMainThreadAsync(() => App.AppContainer.Resolve<IViewsConfigManager>().SaveView(yard));
            var cells = await UntilAsync(() => Cells(Xamarin.Forms.Platform.Android.Platform.GetRenderer(monitoring.MultipictureView)?.View).ToList() is var shown
                && shown.Take(3).Select(c => c.CameraId).SequenceEqual(ids) ? shown : null);

            await OnMainThreadAsync(() =>
            {
                // The grid's layout pass (none runs on the stand-in): two cells a row.
                for (var i = 0; i < cells.Count; i++)
                    cells[i].Layout(i % 2 * 100, i / 2 * 100, i % 2 * 100 + 100, i / 2 * 100 + 100);
                // The drag helper hands the finger's capture, move and release to the view's callback.
                var grid = cells[0].Parent;
                var drag = (Android.Support.V4.Widget.ViewDragHelper.Callback)grid.GetType()
                    .GetField("_dragCallback", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(grid);
                drag.OnViewCaptured(cells[0], 0);
                cells[0].SetX(10);
                cells[0].SetY(90);
                drag.OnViewReleased(cells[0], 0, 0);
            });

            var stored = new ServersStorage(android::Manager.AndroidApplicationManager.Log).GetServer(server.ServersStorageId).Views.Single(v => v.ViewId == yard.ViewId);
            Assert.Equal((ids[2], ids[1], ids[0]), (stored.Cameras[0], stored.Cameras[1], stored.Cameras[2]));
        }

        internal static IEnumerable<MultipictureCell> Cells(Android.Views.View view) =>
            view is MultipictureCell cell ? new[] { cell }
            : view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).SelectMany(i => Cells(group.GetChildAt(i)))
            : Enumerable.Empty<MultipictureCell>();

        // A view made in the editor (a name, one camera ticked) shows in the views list;
        // selecting it there makes it the current view and goes back to the monitoring tab.
        [Fact]
        public Task AViewMadeInTheEditorIsListedAndBecomesCurrentWhenSelected() => RunAsync(nameof(MakeAndSelectViewAsync));

        public static async Task MakeAndSelectViewAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var main = await ConnectedMainPageAsync(videoServer);
            var settings = (SettingsVm)Tab<SettingsView>(main).BindingContext;

            await OnMainThreadAsync(() => settings.ShowViewsCommand.Execute(null));
            var list = (ViewsListVm)(await PageOnScreenAsync(p => p is ViewsListPage)).BindingContext;
            await OnMainThreadAsync(() => list.AddViewCommand.Execute(null));
            var editor = (ViewEditorVm)(await PageOnScreenAsync(p => p is ViewEditorPage)).BindingContext;
            var parking = await UntilAsync(() => editor.IsLoading ? null
                : editor.AllChannels?.OfType<CheckableChannelsTreeNodeVm>().FirstOrDefault(n => n.Text == "Parking"));
            await OnMainThreadAsync(() =>
            {
                parking.IsChecked = true;
                editor.ViewName = "Yard";
                editor.SaveViewCommand.Execute(null);
            });

            await PageOnScreenAsync(p => p is ViewsListPage);
            var made = await UntilAsync(() => list.ViewsList?.SingleOrDefault(v => v.ViewName == "Yard"));
            Assert.Equal(new[] { parking.ChannelId }, made.ChannelsIds);
            // A new view is made current at once: another one is selected first.
            await OnMainThreadAsync(() => list.SelectViewCommand.Execute(list.ViewsList.First(v => v != made)));
            await PageOnScreenAsync(p => p is MainTabbedPage);
            Assert.NotEqual(made.View.ViewId, App.AppContainer.Resolve<ICurrentViewController>().CurrentView.ViewId);

            await OnMainThreadAsync(() => settings.ShowViewsCommand.Execute(null));
            list = (ViewsListVm)(await PageOnScreenAsync(p => p is ViewsListPage)).BindingContext;
            made = await UntilAsync(() => list.ViewsList?.SingleOrDefault(v => v.ViewName == "Yard"));
            await OnMainThreadAsync(() => list.SelectViewCommand.Execute(made));

            await PageOnScreenAsync(p => p is MainTabbedPage);
            var current = App.AppContainer.Resolve<ICurrentViewController>().CurrentView;
            Assert.Equal((made.View.ViewId, "Yard"), (current.ViewId, current.ViewName));
            Assert.Equal(0, ((MainTabbedVm)main.BindingContext).SelectedTabIndex);
        }

        // A search by part of a camera's name finds it in the search tab; opening the
        // result asks for that camera in the fullscreen activity.
        [Fact]
        public Task ASearchFindsACameraByPartOfItsNameAndOpensItFullscreen() => RunAsync(nameof(SearchAndOpenAsync));

        public static async Task SearchAndOpenAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var main = await ConnectedMainPageAsync(videoServer);
            var search = (ChannelSelectorVm)Tab<ChannelSelector>(main).BindingContext;
            await UntilAsync(() => search.AllChannels?.Count > 0 ? search : null);

            await OnMainThreadAsync(() => search.SearchText = "arki");
            var found = Assert.Single(search.SearchedItems);
            Assert.Equal("Parking", found.Header);
            await OnMainThreadAsync(() => search.TapCommand.Execute(found));

            var fullscreen = await UntilAsync(() => CrossCurrentActivity.Current.Activity as FullscreenActivity);
            var parking = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer.ServerConfig.ActiveChannels.Single(c => c.Name == "Parking");
            Assert.Equal(found.ChannelOrFolderId.ToString(), fullscreen.Intent.GetStringExtra(FullscreenActivity.CameraIdBundleKey));
            Assert.Equal(parking.CameraId, found.ChannelOrFolderId);
        }

        // In a local view shown after the server's view, a tap on an empty cell asks the
        // search tab for its camera; the camera tapped there goes into the cell, saved in the view.
        [Fact]
        public Task ACameraChosenForAnEmptyCellIsSavedInTheServersView() => RunAsync(nameof(ChooseCameraForCellAsync));

        public static async Task ChooseCameraForCellAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var main = await ConnectedMainPageAsync(videoServer);
            var monitoring = (VideoMonitoringVm)Tab<VideoMonitoringView>(main).BindingContext;
            await UntilAsync(() => monitoring.MultipictureView as GridMultipictureNativeView);
            var server = App.AppContainer.Resolve<IConnectionServerManager>().CurrentServer;
            var yard = new GridView("Yard") { GridType = Core.Helpers.Helpers.GridType.Four, Cameras = new Dictionary<int, Guid>() };
            await OnMainThreadAsync(() => App.AppContainer.Resolve<IViewsConfigManager>().SaveView(yard));
            var cell = await UntilAsync(() => Cells(Xamarin.Forms.Platform.Android.Platform.GetRenderer(monitoring.MultipictureView)?.View).ToList() is var shown
                && shown.Count > 0 && shown.All(c => c.CameraId == Guid.Empty) ? shown[0] : null);

            await OnMainThreadAsync(() =>
            {
                cell.Layout(0, 0, 100, 100);
                ((android::Brirarel.Views.Multipicture.MultipictureView)cell.Parent).OnSingleTapUp(Android.Views.MotionEvent.Obtain(0, 0, Android.Views.MotionEventActions.Up, 50, 50, 0));
            });
            var tabs = (MainTabbedVm)main.BindingContext;
            var search = await UntilAsync(() => tabs.SelectedTabIndex == 1 ? (ChannelSelectorVm)Tab<ChannelSelector>(main).BindingContext : null);
            var parking = search.AllChannels.OfType<CheckableChannelsTreeNodeVm>().First(n => n.Text == "Parking");
            await OnMainThreadAsync(() => search.OpenCameraCommand.Execute(parking));

            await UntilAsync(() => tabs.SelectedTabIndex == 0 && cell.CameraId == parking.ChannelId ? cell : null);
            var stored = new ServersStorage(android::Manager.AndroidApplicationManager.Log).GetServer(server.ServersStorageId).Views.Single(v => v.ViewId == yard.ViewId);
            Assert.Equal(parking.ChannelId, stored.Cameras[0]);
        }

        // Back from the search tab, a tap on the monitoring tab only selects it: the views panel
        // stays as it was. A second tap on the monitoring tab shows or hides the panel.
        [Fact]
        public Task OnlyASecondTapOnTheMonitoringTabTogglesTheViewsPanel() => RunAsync(nameof(TapTabsAsync));

        public static async Task TapTabsAsync()
        {
            await using var videoServer = VideoServerHost.Start();
            var main = await ConnectedMainPageAsync(videoServer);
            var monitoring = (VideoMonitoringVm)Tab<VideoMonitoringView>(main).BindingContext;
            var tabs = (MainTabbedVm)main.BindingContext;
            var monitoringTab = main.FindByName<BottomTabItem>("VideoMonitoringTabButton");
            var searchTab = ((Grid)monitoringTab.Parent).Children[1];
            var panel = monitoring.IsViewsPanelVisible;

            await OnMainThreadAsync(() => Tap(searchTab));
            await UntilAsync(() => tabs.SelectedTabIndex == 1 ? tabs : null);
            await OnMainThreadAsync(() => Tap(monitoringTab));
            await UntilAsync(() => tabs.SelectedTabIndex == 0 ? tabs : null);
            Assert.Equal(panel, monitoring.IsViewsPanelVisible);

            await OnMainThreadAsync(() => Tap(monitoringTab));
            Assert.Equal(!panel, monitoring.IsViewsPanelVisible);
        }

        /// <summary>A tap as Forms hands it to a view: to its tap recognizers, in their order.</summary>
        private static void Tap(Xamarin.Forms.View view)
        {
            var sendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                sendTapped.Invoke(tap, new object[] { view });
        }

        public static async Task FirstStartAsync()
        {
            StartTheApp();
            await PageOnScreenAsync(page => page is Core.Helpers.GUI.Agreement.MetricaAgreementPage);
        }

        private static Task RunAsync(string job) => RunAsync(typeof(MonitoringJobsTests), job);

        /// <summary>A first start answers the agreement; the job (of the tests' class) then runs on a later start.</summary>
        internal static async Task RunAsync(Type tests, string job)
        {
            await InNewProcessStateAsync(nameof(FirstStartAsync));
            await HostStart.InNewProcessStateAsync(tests, job);
        }

        /// <summary>Starts the app with a stored auto-connect server; the main page once it opens.</summary>
        internal static async Task<MainTabbedPage> ConnectedMainPageAsync(VideoServerHost videoServer)
        {
            StoreServer(videoServer);
            StartTheApp();
            return (MainTabbedPage)await PageOnScreenAsync(p => p is MainTabbedPage);
        }

        /// <summary>Stores the stand-in as the operator's server, the auto-connect one unless told.</summary>
        internal static SelfManagedServer StoreServer(VideoServerHost videoServer, bool isPushActive = false, bool isAutoConnect = true)
        {
            var server = new SelfManagedServer
            {
                IpAddress = videoServer.Url,
                Name = "Office",
                User = "operator",
                Password = Md5Hash.GetMd5Hash("operator"),
                IsPushNotificationActive = isPushActive,
                ServersStorageId = Guid.NewGuid()
            };
            new ServersStorage(android::Manager.AndroidApplicationManager.Log).SaveServer(server);
            if (isAutoConnect)
            {
                var settings = new AppSettingsManager();
                var appSettings = settings.GetSettings();
                appSettings.AutoConnectionServerId = server.ServersStorageId.ToString();
                settings.SaveSettings(appSettings);
            }
            return server;
        }

        internal static T Tab<T>(MainTabbedPage main) where T : Xamarin.Forms.View =>
            main.FindByName<ViewSwitcher>("Switcher").Children.OfType<T>().Single();

        private static Task InNewProcessStateAsync(string method) => HostStart.InNewProcessStateAsync(typeof(MonitoringJobsTests), method);
    }
}
