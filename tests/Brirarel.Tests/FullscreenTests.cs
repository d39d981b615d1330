extern alias android;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Common.Sound.G711U;
using Core.Helpers.Logging;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Plugin.CurrentActivity;
using VideoServer;
using Xunit;
using AndroidApplication = Android.App.Application;
using AndroidApplicationManager = android::Manager.AndroidApplicationManager;
using FullscreenActivity = android::Brirarel.Controllers.FullscreenActivity;
using Resource = android::Brirarel.Resource;
using UserScenariosDialogFragment = android::Brirarel.UIControls.Dialogs.UserScenariosDialogFragment;
using VideoPlayerView = android::Brirarel.Views.VideoPlayerView;
using View = Android.Views.View;

namespace Brirarel.Tests
{
    /// <summary>
    /// The fullscreen player (job A19) as a notification or a grid cell opens it: an intent for a
    /// camera of a stored server, against the stand-in video server in-process, with the app's
    /// data in a temporary folder.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class FullscreenTests : IAsyncLifetime
    {
        private const string DataVariable = "BRIRAREL_DATA";
        private const string PersonalVariable = "XDG_DOCUMENTS_DIR";
        private static readonly Guid Entrance = new Guid("5a9e8683-2899-4ceb-85ce-7624f13d4635");
        private static readonly Guid LightsOn = new Guid("63aa0dd4-1a46-48a4-8412-0e61ce5e6036");
        private static readonly Guid Parking = new Guid("c8bd9c95-d06e-4397-9c32-6fdd908cc37d");
        private static readonly Guid Warehouse = new Guid("3b6d3bf1-5662-4f25-b8c2-8ccfc156d9a1");

        private readonly string _previousDataFolder = Environment.GetEnvironmentVariable(DataVariable);
        private readonly string _previousPersonal = Environment.GetEnvironmentVariable(PersonalVariable);
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "brirarel-fullscreen-" + Guid.NewGuid().ToString("N"));
        private VideoServerHost _videoServer;

        public Task InitializeAsync()
        {
            Directory.CreateDirectory(_dataFolder);
            Environment.SetEnvironmentVariable(DataVariable, _dataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _dataFolder);
            _videoServer = VideoServerHost.Start();
            return Task.CompletedTask;
        }

        public async Task DisposeAsync()
        {
            await _videoServer.DisposeAsync();
            Environment.SetEnvironmentVariable(DataVariable, _previousDataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _previousPersonal);
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
        }

        // Started for an MJPEG camera of a stored server it isn't connected to, the activity
        // connects, opens the camera's live stream and shows its frames one after another in the
        // player page's picture, decoded at their size (the server's pictures are 64x48). Its live
        // bar offers what this operator may do with the camera: its archive, but no PTZ.
        [Fact]
        public async Task AStartedFullscreenActivityShowsTheCamerasLiveFrames()
        {
            var server = new SelfManagedServer
            {
                Name = "Office",
                IpAddress = _videoServer.Url,
                User = "operator",
                Password = Md5Hash.GetMd5Hash("operator"),
                ServersStorageId = Guid.NewGuid()
            };
            new ServersStorage(new NoLogger()).SaveServer(server);

            var context = AndroidApplication.Context;
            var intent = new Intent(context, typeof(FullscreenActivity));
            intent.PutExtra(FullscreenActivity.ServerIdBundleKey, server.ServersStorageId.ToString());
            intent.PutExtra(FullscreenActivity.CameraIdBundleKey, Parking.ToString());
            context.StartActivity(intent);

            var shown = new List<Bitmap>();
            FullscreenActivity activity = null;
            try
            {
                var archiveButton = ViewStates.Gone;
                var ptzButton = ViewStates.Visible;
                var deadline = DateTime.UtcNow.AddSeconds(30);
                while (shown.Count < 2 && DateTime.UtcNow < deadline)
                {
                    await Task.Delay(100);
                    await OnMainThreadAsync(() =>
                    {
                        activity = CrossCurrentActivity.Current.Activity as FullscreenActivity;
                        var page = activity == null ? null : FindPage(activity.Window.DecorView);
                        var bitmap = (page?.MjpegDisplay.Drawable as BitmapDrawable)?.Bitmap;
                        if (bitmap != null && !shown.Contains(bitmap))
                            shown.Add(bitmap);
                        archiveButton = activity?.FindViewById<View>(Resource.Id.button_archive)?.Visibility ?? ViewStates.Gone;
                        ptzButton = activity?.FindViewById<View>(Resource.Id.button_ptz)?.Visibility ?? ViewStates.Visible;
                    });
                }

                Assert.NotNull(activity);
                Assert.Equal("Parking", activity.Title);
                Assert.Equal(2, shown.Count);
                Assert.All(shown, bitmap => Assert.Equal((64, 48), (bitmap.Width, bitmap.Height)));
                Assert.Equal((ViewStates.Visible, ViewStates.Gone), (archiveButton, ptzButton));
            }
            finally
            {
                activity?.Finish();
            }
        }

        // Job A23: the Sound menu item turns the camera's sound on, and the stand-in's G.711
        // parts come out at the audio track as the PCM the project's µ-law decoder gives for them,
        // in the order they were sent.
        [Fact]
        public async Task SoundFramesComeOutAsThePcmTheCodecGives()
        {
            var activity = await StartFullscreenAsync(Warehouse);
            try
            {
                IMenuItem sound = null;
                await WaitForAsync(() => (sound = OptionsMenu(activity).FindItem(Resource.Id.option_toggle_sound)) != null, "the Sound menu item");
                await OnMainThreadAsync(() => activity.OnOptionsItemSelected(sound));
                Assert.Equal(1.0f, AndroidApplicationManager.AudioPlayerKeeper.Volume);

                AudioTrack track = null;
                await WaitForAsync(() => (track = Field(Field(AndroidApplicationManager.AudioPlayerKeeper, "_audioPlayer"), "_audioTrack") as AudioTrack)?.Written.Length > 3200,
                    "PCM at the audio track");
                var played = track.Written;
                var decoded = _videoServer.SoundSent.SelectMany(part => new MuLawDecodingStrategy().Decode(part)).ToArray();
                Assert.Equal(decoded.Take(played.Length), played);
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // Job A24: the live bar's screenshot button saves the picture on screen as a JPEG file
        // under the app's data folder, named after the camera.
        [Fact]
        public async Task AScreenshotFileAppears()
        {
            var activity = await StartFullscreenAsync(Warehouse);
            try
            {
                await WaitForAsync(() => FindPage(activity.Window.DecorView)?.GetSnapshotOfMjpegView() != null
                    && activity.FindViewById<View>(Resource.Id.button_screenshot)?.Visibility == ViewStates.Visible, "a picture and the screenshot button");
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_screenshot).PerformClick());

                string[] files = null;
                await WaitForAsync(() => (files = Directory.GetFiles(_dataFolder, "Warehouse_*.jpg", SearchOption.AllDirectories)).Length > 0, "a screenshot file");
                var bytes = File.ReadAllBytes(Assert.Single(files));
                var picture = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                Assert.Equal((64, 48), (picture.Width, picture.Height));
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // Job A25: with two scenarios on the camera, the live bar's scenarios button lists them in
        // the scenarios sheet; picking the second runs "Lights on" on the stand-in and closes the sheet.
        [Fact]
        public async Task TheScenariosSheetRunsThePickedScenarioOnTheStandIn()
        {
            var activity = await StartFullscreenAsync(Entrance);
            try
            {
                await WaitForAsync(() => activity.FindViewById<View>(Resource.Id.button_user_scenarios)?.Visibility == ViewStates.Visible, "the scenarios button");
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_user_scenarios).PerformClick());
                RecyclerView list = null;
                await WaitForAsync(() => (list = ScenariosSheet(activity)?.View?.FindViewById<RecyclerView>(Resource.Id.RecyclerViewUserScenarios))?.ChildCount == 2,
                    "the two scenarios listed");
                await OnMainThreadAsync(() => list.GetChildAt(1).FindViewById<View>(Resource.Id.RecyclerItemLayout).PerformClick());
                await WaitForAsync(() => _videoServer.ScenarioRuns.Count > 0 && ScenariosSheet(activity) == null, "the run and the sheet closed");

                var run = Assert.Single(_videoServer.ScenarioRuns);
                Assert.Equal((Entrance, LightsOn, "root"), (run.ChannelId, run.ScenarioId, run.Login));
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        private static UserScenariosDialogFragment ScenariosSheet(FullscreenActivity activity)
        {
            return activity.SupportFragmentManager.FindFragmentByTag("Custom Scenario Dialog") as UserScenariosDialogFragment;
        }

        private async Task<FullscreenActivity> StartFullscreenAsync(Guid camera)
        {
            var server = new SelfManagedServer
            {
                Name = "Office",
                IpAddress = _videoServer.Url,
                User = "root",
                Password = string.Empty,
                ServersStorageId = Guid.NewGuid()
            };
            new ServersStorage(new NoLogger()).SaveServer(server);

            var context = AndroidApplication.Context;
            var intent = new Intent(context, typeof(FullscreenActivity));
            intent.PutExtra(FullscreenActivity.ServerIdBundleKey, server.ServersStorageId.ToString());
            intent.PutExtra(FullscreenActivity.CameraIdBundleKey, camera.ToString());
            context.StartActivity(intent);
            FullscreenActivity activity = null;
            await WaitForAsync(() => (activity = CrossCurrentActivity.Current.Activity as FullscreenActivity) != null, "the activity");
            return activity;
        }

        private static IMenu OptionsMenu(Android.App.Activity activity)
        {
            return (IMenu)typeof(Android.App.Activity).GetField("_optionsMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(activity);
        }

        private static object Field(object owner, string name)
        {
            return owner?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static async Task WaitForAsync(Func<bool> done, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            var reached = false;
            while (!reached && DateTime.UtcNow < deadline)
            {
                await Task.Delay(100);
                await OnMainThreadAsync(() => reached = done());
            }
            Assert.True(reached, "Waited in vain for " + what);
        }

        private static VideoPlayerView FindPage(View view)
        {
            if (view is VideoPlayerView page)
                return page;
            if (!(view is ViewGroup group))
                return null;
            return Enumerable.Range(0, group.ChildCount).Select(i => FindPage(group.GetChildAt(i))).FirstOrDefault(p => p != null);
        }

        private static Task OnMainThreadAsync(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        private sealed class NoLogger : ILogger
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
    }
}
