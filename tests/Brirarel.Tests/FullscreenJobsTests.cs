extern alias android;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Common.Sound.G711U;
using Core.Helpers.Localization;
using Core.Helpers.Logging;
using Core.Helpers.Storage;
using Core.Helpers.Util;
using Plugin.CurrentActivity;
using VideoServer;
using Xunit;
using AndroidApplication = Android.App.Application;
using AndroidApplicationManager = android::Manager.AndroidApplicationManager;
using FullscreenActivity = android::Brirarel.Controllers.FullscreenActivity;
using FullscreenPresenter = android::Brirarel.Presenters.FullscreenPresenter;
using McErrorDialog = android::Brirarel.UIControls.Dialogs.McErrorDialog;
using OnFrameReceivedBroadcastReceiver = android::Brirarel.Util.OnFrameReceivedBroadcastReceiver;
using Resource = android::Brirarel.Resource;
using StreamTypesDialogFragment = android::Brirarel.UIControls.Dialogs.StreamTypesDialogFragment;
using TimelineStripView = android::Brirarel.Views.ArchiveTimeline.TimelineStripView;
using UserScenariosDialogFragment = android::Brirarel.UIControls.Dialogs.UserScenariosDialogFragment;
using VideoPlayerView = android::Brirarel.Views.VideoPlayerView;
using View = Android.Views.View;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The fullscreen player's jobs (live video, sound, screenshot, PTZ, archive, user scenarios),
    /// each from FullscreenActivity started with the intent the grid sends, against the stand-in video
    /// server in-process, with the app's data in a temporary folder.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class FullscreenJobsTests : AppDataFolder, IAsyncLifetime
    {
        private static readonly Guid Entrance = new Guid("5a9e8683-2899-4ceb-85ce-7624f13d4635");
        private static readonly Guid LightsOn = new Guid("63aa0dd4-1a46-48a4-8412-0e61ce5e6036");
        private static readonly Guid OpenTheGate = new Guid("156ff9b2-c92a-4bdc-8938-f10b74b4c54f");
        private static readonly Guid Parking = new Guid("c8bd9c95-d06e-4397-9c32-6fdd908cc37d");
        private static readonly Guid Warehouse = new Guid("3b6d3bf1-5662-4f25-b8c2-8ccfc156d9a1");
        private static readonly Guid Backyard = new Guid("85346130-c684-4ad8-a9fb-2ac5552c4202");
        private static readonly Guid AllCameras = new Guid("d7741780-52d8-459b-884e-ab962a5ba8cd");

        private VideoServerHost _videoServer;

        public FullscreenJobsTests() : base("brirarel-fullscreen-jobs-")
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

        // Started for an MJPEG camera of a stored server it isn't connected to, the activity
        // connects, opens the camera's live stream and shows its frames one after another in the
        // player page's picture, decoded at their size (the server's pictures are 64x48). Its live
        // bar offers what this operator may do with the camera: its archive, but no PTZ.
        [Fact]
        public async Task AStartedFullscreenActivityShowsTheCamerasLiveFrames()
        {
            var activity = await StartFullscreenAsync("operator", "operator", Parking);
            var shown = new List<Bitmap>();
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
                        var page = FindPage(activity.Window.DecorView);
                        var bitmap = (page?.MjpegDisplay.Drawable as BitmapDrawable)?.Bitmap;
                        if (bitmap != null && !shown.Contains(bitmap))
                            shown.Add(bitmap);
                        archiveButton = activity.FindViewById<View>(Resource.Id.button_archive)?.Visibility ?? ViewStates.Gone;
                        ptzButton = activity.FindViewById<View>(Resource.Id.button_ptz)?.Visibility ?? ViewStates.Visible;
                    });
                }

                Assert.Equal("Parking", activity.Title);
                Assert.Equal(2, shown.Count);
                Assert.All(shown, bitmap => Assert.Equal((64, 48), (bitmap.Width, bitmap.Height)));
                Assert.Equal((ViewStates.Visible, ViewStates.Gone), (archiveButton, ptzButton));
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // The Sound menu item turns the camera's sound on, and the stand-in's G.711
        // parts come out at the audio track as the PCM the project's µ-law decoder gives for them,
        // in the order they were sent.
        [Fact]
        public async Task SoundFramesComeOutAsThePcmTheCodecGives()
        {
            var activity = await StartFullscreenAsync("root", string.Empty, Warehouse);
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

        // The live bar's screenshot button saves the picture on screen as a JPEG file
        // under the app's data folder, named after the camera.
        [Fact]
        public async Task AScreenshotFileAppears()
        {
            var activity = await StartFullscreenAsync("root", string.Empty, Warehouse);
            try
            {
                await WaitForAsync(() => FindPage(activity.Window.DecorView)?.GetSnapshotOfMjpegView() != null
                    && activity.FindViewById<View>(Resource.Id.button_screenshot)?.Visibility == ViewStates.Visible, "a picture and the screenshot button");
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_screenshot).PerformClick());

                string[] files = null;
                await WaitForAsync(() => (files = Directory.GetFiles(DataFolder, "Warehouse_*.jpg", SearchOption.AllDirectories)).Length > 0, "a screenshot file");
                var bytes = File.ReadAllBytes(Assert.Single(files));
                var picture = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
                Assert.Equal((64, 48), (picture.Width, picture.Height));
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // With two scenarios on the camera, the live bar's scenarios button lists them in
        // the scenarios sheet; picking the second runs "Lights on" on the stand-in and closes the sheet.
        [Fact]
        public async Task TheScenariosSheetRunsThePickedScenarioOnTheStandIn()
        {
            var activity = await StartFullscreenAsync("root", string.Empty, Entrance);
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

        // The live bar's quality button lists the four qualities in the quality sheet, the
        // stored middle one marked; picking High has the player ask the stand-in for the Entrance
        // camera's H.264 main stream at the server's high resolution, and the pick is kept.
        [Fact]
        public async Task AQualityPickedInTheSheetIsAskedOfTheStandInAndKept()
        {
            var requests = new SettingsJobsTests.RequestLog();
            await _videoServer.DisposeAsync();
            _videoServer = VideoServerHost.Start(log: requests.Writer);
            var activity = await StartFullscreenAsync("root", string.Empty, Entrance);
            try
            {
                await WaitForAsync(() => Visible(activity, Resource.Id.button_quality), "the live bar's quality button");
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_quality).PerformClick());
                RecyclerView list = null;
                await WaitForAsync(() => (list = QualitySheet(activity)?.View?.FindViewById<RecyclerView>(Resource.Id.RecyclerViewStreamTypes))?.ChildCount == 4,
                    "the four qualities listed");
                var rows = Enumerable.Range(0, 4).Select(i => list.GetChildAt(i).FindViewById<TextView>(Resource.Id.TextAction)).ToList();
                Assert.Equal(new[] { false, true, false, false }, rows.Select(row => row.CurrentTextColor != Color.Black));
                var before = requests.Text().Length;
                await OnMainThreadAsync(() => list.GetChildAt(0).FindViewById<View>(Resource.Id.RecyclerItemLayout).PerformClick());
                await WaitForAsync(() => requests.Text().Substring(before).Contains("streamtype=Main") && QualitySheet(activity) == null, "the main stream asked");

                var asked = requests.Text().Substring(before).Split('\n').First(r => r.Contains("streamtype=Main"));
                Assert.Contains("/videodata?channelid=" + Entrance + "&", asked);
                Assert.Contains("&resolutionX=1280&resolutionY=720&", asked);
                Assert.Equal(Common.Helpers.StreamType.highres, new Core.Helpers.Settings.AppSettingsManager().GetVideoSettings().LastSelectedStreamType);
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // A live stream the server ends is asked for again each time, not only the first time
        // (when the login moves into the URL): the stand-in stops and starts again on its ports
        // twice while Parking plays.
        [Fact]
        public async Task AStreamTheServerEndsIsAskedForAgainEachTime()
        {
            var requests = new SettingsJobsTests.RequestLog();
            await _videoServer.DisposeAsync();
            _videoServer = VideoServerHost.Start(log: requests.Writer);
            var activity = await StartFullscreenAsync("operator", "operator", Parking);
            try
            {
                var before = 0;
                for (var end = 0; end < 3; end++)
                {
                    if (end > 0)
                    {
                        before = requests.Text().Length;
                        var (http, https) = (new Uri(_videoServer.Url).Port, new Uri(_videoServer.HttpsUrl).Port);
                        await _videoServer.DisposeAsync();
                        _videoServer = VideoServerHost.Start(port: http, httpsPort: https, log: requests.Writer);
                    }
                    await WaitForAsync(() => requests.Text().Substring(before).Contains("/mobile?channelid=" + Parking), $"Parking asked after end {end}");
                }
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // The live bar's quality button follows a swipe as the archive button does: guests, let
        // connect from mobiles and see every archive here, may watch Parking live, not Entrance,
        // so in the view of all cameras it hides on Entrance and shows again back on Parking.
        [Fact]
        public async Task TheQualityButtonFollowsTheLiveRightOfTheCameraSwipedTo()
        {
            await RestartVideoServerAsync(users => users.Replace("\"CanGetTranscodedVideoFromMobileServer\": false", "\"CanGetTranscodedVideoFromMobileServer\": true")
                .Replace("\"Archive\": [ ]", "\"Archive\": [ \"*\" ]"), "users.json");
            var activity = await StartFullscreenAsync("guest", "guest", Parking, view: AllCameras);
            try
            {
                await WaitForAsync(() => Visible(activity, Resource.Id.button_quality), "the quality button on Parking");
                var pager = (Android.Support.V4.View.ViewPager)Field(activity, "_pager");
                await OnMainThreadAsync(() => pager.CurrentItem = 0);
                await WaitForAsync(() => activity.Title == "Entrance" && !Visible(activity, Resource.Id.button_quality), "the quality button hidden on Entrance");
                await OnMainThreadAsync(() => pager.CurrentItem = 1);
                await WaitForAsync(() => activity.Title == "Parking" && Visible(activity, Resource.Id.button_quality), "the quality button back on Parking");
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // A camera the connected server does not list (Backyard's channel is disabled) ends in
        // the CameraNotFound dialog, with no crash on the way (the options menu is made after the
        // activity resumes), and its OK finishes the activity.
        [Fact]
        public async Task ACameraTheServerDoesNotListShowsCameraNotFoundAndOkFinishes()
        {
            var crashes = new TextWriterTraceListener(new StringWriter());
            Trace.Listeners.Add(crashes);
            try
            {
                var activity = await StartFullscreenAsync("root", string.Empty, Backyard);
                Android.App.Dialog dialog = null;
                await WaitForAsync(() => (dialog = (activity.SupportFragmentManager.FindFragmentByTag("insignificant_tag") as McErrorDialog)?.Dialog) != null,
                    "the error dialog");
                Assert.Equal(LocalizationResource.CameraNotFound, dialog.FindViewById<TextView>(Android.Resource.Id.Message).Text);
                await OnMainThreadAsync(() => dialog.FindViewById<View>(Android.Resource.Id.Button1).PerformClick());
                Assert.True(activity.IsFinishing);
                crashes.Flush();
                Assert.DoesNotContain("FullscreenActivity", crashes.Writer.ToString());
            }
            finally
            {
                Trace.Listeners.Remove(crashes);
            }
        }

        // The administrator opens the PTZ bar from the live bar. With move-to on, a tap at
        // three quarters across and three eighths down the picture turns the head by that much
        // of its 60x34 degree view (the capabilities' 1920x1080 goes into the request); then the
        // presets menu's second entry turns it to "Lobby".
        [Fact]
        public async Task ThePtzBarTurnsTheStandInsCameraByMoveToAndPreset()
        {
            var activity = await StartFullscreenAsync("root", string.Empty, Entrance);
            try
            {
                await WaitForAsync(() => Visible(activity, Resource.Id.button_ptz), "the live bar's PTZ button");
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_ptz).PerformClick());
                await WaitForAsync(() => Visible(activity, Resource.Id.button_ptz_move_to) && Visible(activity, Resource.Id.button_ptz_presets),
                    "the PTZ bar's move-to and presets buttons");

                await OnMainThreadAsync(() =>
                {
                    activity.FindViewById<View>(Resource.Id.button_ptz_move_to).PerformClick();
                    activity.OnSingleTap(new System.Drawing.Point(480, 135), new System.Drawing.Size(640, 360));
                });
                var moved = await WaitForPtzAsync(state => (double)state.Attribute("Pan") != 0);
                Assert.Equal((15.0, 4.25), ((double)moved.Attribute("Pan"), (double)moved.Attribute("Tilt")));

                var shown = PopupMenu.Shown;
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_ptz_presets).PerformClick());
                await WaitForAsync(() => PopupMenu.Shown != shown, "the presets menu");
                await OnMainThreadAsync(() => PopupMenu.Shown.Menu.PerformIdentifierAction(PopupMenu.Shown.Menu.GetItem(1).ItemId, 0));
                var preset = await WaitForPtzAsync(state => (string)state.Attribute("Preset") != string.Empty);
                Assert.Equal(("Lobby", 40.0, 1.5), ((string)preset.Attribute("Preset"), (double)preset.Attribute("Pan"), (double)preset.Attribute("Zoom")));
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // Opened by the grid at an archive moment a few seconds back (Parking recorded around
        // the clock here), the player asks the stand-in for the archive from that moment: its
        // first frame carries that time. Played faster from the archive bar, the recording runs
        // out at "now" and the page shows the end-of-archive state.
        [Fact]
        public async Task AnArchiveStartedAtAnAskedTimePlaysFromItToTheEndOfTheArchive()
        {
            await RestartVideoServerAsync(channels => channels.Replace("{ \"From\": \"06:00:00\", \"To\": \"22:00:00\" }", "{ \"From\": \"00:00:00\", \"To\": \"24:00:00\" }"));
            var asked = DateTime.UtcNow.AddSeconds(-3);
            asked = asked.AddTicks(-(asked.Ticks % TimeSpan.TicksPerSecond));
            var frames = new List<DateTime>();
            var receiver = new OnFrameReceivedBroadcastReceiver();
            receiver.FrameReceived += (sender, time) => frames.Add(time.ToUniversalTime());
            LocalBroadcastManager.GetInstance(AndroidApplication.Context).RegisterReceiver(receiver, new IntentFilter(OnFrameReceivedBroadcastReceiver.FrameReceivedAction));
            var activity = await StartFullscreenAsync("operator", "operator", Parking, asked.ToLocalTime());
            try
            {
                await WaitForAsync(() => frames.Count > 0 && Visible(activity, Resource.Id.button_archive_forward), "the first archive frame");
                Assert.InRange(frames[0], asked, asked.AddSeconds(1));
                for (var i = 0; i < 3; i++)
                {
                    await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_archive_forward).PerformClick());
                    await Task.Delay(300);
                }

                TextView placeholder = null;
                await WaitForAsync(() =>
                {
                    placeholder = FindPage(activity.Window.DecorView) is VideoPlayerView page ? (TextView)Field(page, "_placeholder") : null;
                    return placeholder?.Visibility == ViewStates.Visible && placeholder.Text == LocalizationResource.ArchiveEnded;
                }, "the end-of-archive state");

                Assert.All(frames, time => Assert.InRange(time, asked, DateTime.UtcNow));
            }
            finally
            {
                LocalBroadcastManager.GetInstance(AndroidApplication.Context).UnregisterReceiver(receiver);
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // Opened in the archive, the bar's timeline shows a day around the archive moment holding
        // just what the stand-in answers for that day of Parking (recorded 06:00 to 22:00, up to
        // now), as of the end of its last fragment. A tap at the strip's middle asks the player for
        // the archive at the day's middle.
        [Fact]
        public async Task TheArchiveTimelineHoldsTheStandInsFragmentsOfTheShownDayAndATapAsksForItsTime()
        {
            var activity = await StartFullscreenAsync("operator", "operator", Parking, DateTime.Now.AddMinutes(-1));
            try
            {
                TimelineStripView strip = null;
                await WaitForAsync(() => (strip = activity.FindViewById<TimelineStripView>(Resource.Id.timeline_strip))?.Fragments.Count > 0, "the timeline's fragments");
                var parking = ServerData.Load(VideoServerHost.DefaultDataFolder).FindChannel(Parking);
                await OnMainThreadAsync(() =>
                {
                    var shown = strip.Fragments.Select(f => (f.Id, f.FromTime, f.ToTime)).ToList();
                    var answer = ConfigurationAnswers.ArchiveFragments(parking, ToMilliseconds(strip.FromTime), ToMilliseconds(strip.ToTime), shown.Last().ToTime);
                    Assert.Equal(TimeSpan.FromDays(1), strip.TimeScale);
                    Assert.Equal(answer.Root.Element("Fragments").Elements().Select(e => ((Guid)e.Element("Id"), (DateTime)e.Element("FromTime"), (DateTime)e.Element("ToTime"))), shown);
                });

                var middle = DateTime.MinValue;
                await OnMainThreadAsync(() =>
                {
                    middle = strip.FromTime.AddHours(12);
                    strip.OnSingleTapUp(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 3500, 10, 0));
                });
                var presenter = (FullscreenPresenter)Field(activity, "_presenter");
                Assert.InRange(presenter.CurrentArchiveParams.StartTime, middle.AddSeconds(-1), middle.AddSeconds(1));
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // With one scenario on the camera, the live bar's scenarios button runs it at once: the
        // stand-in records the administrator's run of "Open the gate" on the Entrance camera.
        [Fact]
        public async Task TheScenariosButtonRunsTheCamerasOnlyScenarioOnTheStandIn()
        {
            await RestartVideoServerAsync(channels => channels.Replace(",\n      { \"Id\": \"63aa0dd4-1a46-48a4-8412-0e61ce5e6036\", \"Name\": \"Lights on\" }", string.Empty));
            var activity = await StartFullscreenAsync("root", string.Empty, Entrance);
            try
            {
                await WaitForAsync(() => Visible(activity, Resource.Id.button_user_scenarios), "the live bar's scenarios button");
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_user_scenarios).PerformClick());
                await WaitForAsync(() => _videoServer.ScenarioRuns.Count > 0, "a scenario run");

                var run = Assert.Single(_videoServer.ScenarioRuns);
                Assert.Equal((Entrance, OpenTheGate, "root"), (run.ChannelId, run.ScenarioId, run.Login));
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // Paused ten seconds or more into the archive, the archive bar's play goes on from
        // the paused moment, not from the moment the archive was opened at.
        [Fact]
        public async Task PlayAfterPauseGoesOnFromThePausedMoment()
        {
            await RestartVideoServerAsync(channels => channels.Replace("{ \"From\": \"06:00:00\", \"To\": \"22:00:00\" }", "{ \"From\": \"00:00:00\", \"To\": \"24:00:00\" }"));
            var asked = DateTime.UtcNow.AddMinutes(-3);
            var frames = new ConcurrentQueue<DateTime>();
            var receiver = new OnFrameReceivedBroadcastReceiver();
            receiver.FrameReceived += (sender, time) => frames.Enqueue(time.ToUniversalTime());
            LocalBroadcastManager.GetInstance(AndroidApplication.Context).RegisterReceiver(receiver, new IntentFilter(OnFrameReceivedBroadcastReceiver.FrameReceivedAction));
            var activity = await StartFullscreenAsync("operator", "operator", Parking, asked.ToLocalTime());
            try
            {
                await WaitForAsync(() => frames.LastOrDefault() > asked.AddSeconds(10) && Visible(activity, Resource.Id.button_archive_pause), "ten seconds of the archive");
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_archive_pause).PerformClick());
                await Task.Delay(500);
                var paused = frames.Last();
                var count = frames.Count;
                await OnMainThreadAsync(() => activity.FindViewById<View>(Resource.Id.button_archive_pause).PerformClick());
                await WaitForAsync(() => frames.Count > count, "a frame after play");

                Assert.InRange(frames.ElementAt(count), paused.AddSeconds(-1), paused.AddSeconds(2));
            }
            finally
            {
                LocalBroadcastManager.GetInstance(AndroidApplication.Context).UnregisterReceiver(receiver);
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // At high quality the Entrance camera's H.264 main stream is played on the page's
        // surface: the H.264 player sizes it to the stream's 64x48 pictures, and the decoder takes
        // the frames (it draws nothing here).
        [Fact]
        public async Task AnH264StreamGoesToTheDecoderOnThePagesSurface()
        {
            var settings = new Core.Helpers.Settings.AppSettingsManager();
            var video = settings.GetVideoSettings();
            video.LastSelectedStreamType = Common.Helpers.StreamType.highres;
            settings.SaveVideoSettings(video);
            var activity = await StartFullscreenAsync("root", string.Empty, Entrance);
            try
            {
                object decoder = null;
                await WaitForAsync(() => (decoder = Field(Field(Field(Field(activity, "_playerController"), "_h264PlayerController"), "_decoderHelper"), "_decoder")) != null
                    && FindPage(activity.Window.DecorView).H264FrameSize == new System.Drawing.Size(64, 48), "the H.264 decoder for 64x48 pictures");
                var statistics = Field(decoder, "_decoderStatictics");
                await WaitForAsync(() => ((string)statistics.GetType().GetMethod("GetInputStatistics").Invoke(statistics, null)).Length > 0, "frames at the decoder");
            }
            finally
            {
                await OnMainThreadAsync(() => activity.Finish());
            }
        }

        // At high quality the Warehouse camera's HEVC main stream is played on the page's
        // surface: the decoder is set up from the parameter sets its key frames carry in their
        // CodecInitData header, for the SPS's 64x48 pictures, and takes the frames.
        [Fact]
        public async Task AnHevcStreamGoesToTheDecoderSetUpFromItsCodecInitData()
        {
            var settings = new Core.Helpers.Settings.AppSettingsManager();
            var video = settings.GetVideoSettings();
            video.LastSelectedStreamType = Common.Helpers.StreamType.highres;
            settings.SaveVideoSettings(video);
            var activity = await StartFullscreenAsync("root", string.Empty, Warehouse);
            try
            {
                object decoder = null;
                await WaitForAsync(() => (decoder = Field(Field(Field(activity, "_playerController"), "_hevcPlayerController"), "_hevcDecoder")) != null
                    && (bool)Field(decoder, "_decodingTaskStarted")
                    && FindPage(activity.Window.DecorView).H264FrameSize == new System.Drawing.Size(64, 48), "the HEVC decoder for 64x48 pictures");
                var frames = (Common.Util.DataQueue<Core.Helpers.Video.Hevc.HevcFrameWrapper>)Field(decoder, "_framesQueueToDecoding");
                await WaitForAsync(() => frames.DequeuedCnt > 1, "frames at the decoder");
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

        private static StreamTypesDialogFragment QualitySheet(FullscreenActivity activity)
        {
            return activity.SupportFragmentManager.FindFragmentByTag(StreamTypesDialogFragment.DialogTag) as StreamTypesDialogFragment;
        }

        private static IMenu OptionsMenu(Android.App.Activity activity)
        {
            return (IMenu)typeof(Android.App.Activity).GetField("_optionsMenu", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(activity);
        }

        /// <summary>
        /// The stand-in again, on a copy of its data with channels.json (or another file) changed.
        /// </summary>
        private async Task RestartVideoServerAsync(Func<string, string> change, string changedFile = "channels.json")
        {
            await _videoServer.DisposeAsync();
            var data = Path.Combine(DataFolder, "server");
            foreach (var file in Directory.GetFiles(VideoServerHost.DefaultDataFolder, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(data, Path.GetRelativePath(VideoServerHost.DefaultDataFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            var changed = Path.Combine(data, changedFile);
            File.WriteAllText(changed, change(File.ReadAllText(changed)));
            _videoServer = VideoServerHost.Start(data);
        }

        private async Task<FullscreenActivity> StartFullscreenAsync(string user, string password, Guid camera, DateTime? archiveTime = null, Guid? view = null)
        {
            var server = new SelfManagedServer
            {
                Name = "Office",
                IpAddress = _videoServer.Url,
                User = user,
                Password = password.Length == 0 ? string.Empty : Md5Hash.GetMd5Hash(password),
                ServersStorageId = Guid.NewGuid()
            };
            new ServersStorage(new NoLogger()).SaveServer(server);

            var context = AndroidApplication.Context;
            var intent = new Intent(context, typeof(FullscreenActivity));
            intent.PutExtra(FullscreenActivity.ServerIdBundleKey, server.ServersStorageId.ToString());
            intent.PutExtra(FullscreenActivity.CameraIdBundleKey, camera.ToString());
            if (view.HasValue)
                intent.PutExtra(FullscreenActivity.ViewIdBundleKey, view.Value.ToString());
            if (archiveTime.HasValue)
                intent.PutExtra(FullscreenActivity.ArchiveTimestampBundleKey, archiveTime.Value.ToBinary());
            context.StartActivity(intent);
            FullscreenActivity activity = null;
            await WaitForAsync(() => (activity = CrossCurrentActivity.Current.Activity as FullscreenActivity) != null, "the activity");
            return activity;
        }

        private async Task<XElement> WaitForPtzAsync(Func<XElement, bool> reached)
        {
            XElement state = null;
            await WaitForAsync(() =>
            {
                var text = _videoServer.PtzStateOf(Entrance);
                state = text == null ? null : XElement.Parse(text);
                return state != null && reached(state);
            }, "the camera's PTZ state");
            return state;
        }

        private static DateTime ToMilliseconds(DateTime time)
        {
            return time.AddTicks(-(time.Ticks % TimeSpan.TicksPerMillisecond));
        }

        private static VideoPlayerView FindPage(View view)
        {
            if (view is VideoPlayerView page)
                return page;
            if (!(view is ViewGroup group))
                return null;
            return Enumerable.Range(0, group.ChildCount).Select(i => FindPage(group.GetChildAt(i))).FirstOrDefault(p => p != null);
        }

        private static object Field(object owner, string name)
        {
            return owner?.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static bool Visible(Android.App.Activity activity, int id)
        {
            return activity.FindViewById<View>(id)?.Visibility == ViewStates.Visible;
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
