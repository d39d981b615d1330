/*
 * Runs the app's Android part in-process, each test against its own empty temporary data folder.
 * The constructor creates that folder and points both environment variables at it, and Dispose
 * restores their earlier values and deletes the folder, so nothing one test writes is seen by the
 * next. The tests write through the app's own classes and then read the results back by another
 * path: a second provider object, a second Bundle wrapper, a direct SQLite connection, or the
 * views an adapter fills. For rendering, HostActivity receives a page through static fields, is
 * started by an Intent, and completes a task once OnCreate has loaded the page, so the test can
 * then look up its renderers.
 */
extern alias android;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using android::Brirarel.GUI.Renderers;
using android::Brirarel.Notifications;
using android::Brirarel.Storage;
using android::Brirarel.UIControls.Adapters;
using android::Brirarel.UIControls.Dialogs;
using android::Brirarel.Util.AppInstanceState;
using android::Brirarel.Util.RatingReview;
using Common.Util;
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.Localization;
using Core.Helpers.PushNotification;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AColor = Android.Graphics.Color;
using AndroidApplication = Android.App.Application;
using FormsApplication = Xamarin.Forms.Application;
using Label = Xamarin.Forms.Label;
using BitmapHelper = android::Brirarel.Util.BitmapHelper;
using LogListItemAdapter = android::Brirarel.LogListItemAdapter;
using Resource = android::Brirarel.Resource;
using static Brirarel.Tests.HostStart;

namespace Brirarel.Tests
{
    /// <summary>
    /// The host's data folder and the Forms platform are process-wide, so these tests run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AndroidHostDataFolder
    {
        /// <summary>
        /// This string links the collection definition to every [Collection] attribute that names
        /// it, here and in FullscreenJobsTests, so changing it in one place only would let those
        /// classes run at the same time against the same environment variables.
        /// </summary>
        public const string Name = "Android host data folder";
    }

    /// <summary>
    /// The Android part as its host runs it, its data in a temporary folder: the app's data
    /// folder, which is also the personal folder, as on Android (XDG_DOCUMENTS_DIR here).
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class AndroidHostTests : IDisposable
    {
        private const string DataVariable = "BRIRAREL_DATA";
        private const string PersonalVariable = "XDG_DOCUMENTS_DIR";
        /// <summary>
        /// A fixed UTC time makes the stored notification timestamp predictable; it is read back
        /// through DateTime.FromBinary and compared.
        /// </summary>
        private static readonly DateTime Received = new DateTime(2026, 3, 14, 9, 26, 53, DateTimeKind.Utc);

        /// <summary>
        /// The earlier values are captured when the instance is created, before the constructor
        /// overwrites the variables, so Dispose can put them back.
        /// </summary>
        private readonly string _previousDataFolder = Environment.GetEnvironmentVariable(DataVariable);
        private readonly string _previousPersonal = Environment.GetEnvironmentVariable(PersonalVariable);
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a folder name
        /// no other run uses.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "brirarel-android-" + Guid.NewGuid().ToString("N"));

        public AndroidHostTests()
        {
            // The folder exists before the variables point at it, so the host finds an existing
            // directory.
            Directory.CreateDirectory(_dataFolder);
            Environment.SetEnvironmentVariable(DataVariable, _dataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _dataFolder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(DataVariable, _previousDataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _previousPersonal);
            // The recursive delete removes the database and preferences the test wrote; the check
            // skips the delete when the folder is already gone.
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
        }

        // What outlives its objects: the review prompt's counters in the default shared
        // preferences (kept in the data folder), and the state the activity saves in a Bundle.
        [Fact]
        public void FeedbackCountersAndSavedStateOutliveTheirObjects()
        {
            var context = AndroidApplication.Context;
            var first = new FeedbackDialogPropertiesProvider(context);
            // Starting from an empty folder the count is 0, so two increments give the 2 that a
            // fresh provider must read from storage, not from memory.
            first.SetCountOfAppStart(first.GetCountOfAppStart() + 1);
            first.SetCountOfAppStart(first.GetCountOfAppStart() + 1);
            first.SetDontRequestFeedback(true);
            first.SetLastVersionWithFeedback("3.3.1");

            var later = new FeedbackDialogPropertiesProvider(context);
            Assert.Equal(2, later.GetCountOfAppStart());
            Assert.True(later.GetDontRequestFeedback());
            Assert.False(later.GetIsLastFeedbackDialogHidden());
            Assert.Equal("3.3.1", later.GetLastVersionWithFeedback());
            // A timestamp that was never set reads as an empty string.
            Assert.Equal(string.Empty, later.GetTimeStampOfLastFeedback());
            Assert.NotEmpty(Directory.GetFiles(_dataFolder, "*", SearchOption.AllDirectories));

            var serverId = Guid.NewGuid();
            var bundle = new Bundle();
            // Both wrappers share one Bundle, so restored reads only what saved wrote into it.
            var saved = new AndroidInstanceState(bundle);
            saved.SetGuid("server", serverId);
            saved.SetBoolean("fullscreen", true);
            var restored = new AndroidInstanceState(bundle);
            Assert.Equal(serverId, restored.GetGuid("server"));
            Assert.True(restored.GetBoolean("fullscreen"));
            Assert.False(restored.ContainsKey("camera"));
            // A wrapper over a null Bundle reports no keys.
            Assert.False(new AndroidInstanceState(null).ContainsKey("server"));
        }

        // A frame decodes to its picture's size, read from the JPEG header; asked for a smaller
        // cell it is decoded downsampled (1920x1080 for 640x360: a sample size of 3, which the
        // decoder takes as 2). What is no image decodes to nothing.
        [Fact]
        public void FramesDecodeToTheirSizeOrDownsampledForTheirCell()
        {
            var frame = new ByteDataChunk(Jpeg(1920, 1080));

            // Asking for 0x0 gives the picture at full size, taken from the header alone.
            var full = BitmapHelper.DecodeBitmapFromArray(frame, 0, 0);
            Assert.Equal((1920, 1080), (full.Width, full.Height));
            var cell = BitmapHelper.DecodeBitmapFromArray(frame, 640, 360);
            // Halving 1920x1080 gives 960x540, which is still at least the 640x360 asked for.
            Assert.Equal((960, 540), (cell.Width, cell.Height));
            // Bytes without a JPEG header give null instead of an exception.
            Assert.Null(BitmapHelper.DecodeBitmapFromArray(new ByteDataChunk(new byte[] { 0x00, 0x00, 0x00, 0x01, 0x67 })));
        }

        // A received push is written to the notifications table of the app's database (in the
        // personal folder), and deleting the notifications empties that table.
        [Fact]
        public void PushNotificationsAreKeptInTheAppDatabase()
        {
            var context = AndroidApplication.Context;
            var message = Message("Motion detected", viewed: true);
            SqLiteDatabaseManager.Instance.InsertNotification(context, message);

            // The file "db" is opened directly in the temporary folder, bypassing the manager, to
            // check where and how the row was written.
            using (var db = new SQLiteConnection(Path.Combine(_dataFolder, "db")))
            {
                // Single fails if the insert wrote no row or more than one.
                var row = db.Query<NotificationRow>("select sender_id, sender_name, subject_name, body, timestamp, viewed, server_id from notifications").Single();
                Assert.Equal(message.SenderId.ToString(), row.sender_id);
                Assert.Equal(("Office", "Entrance", "Motion detected"), (row.sender_name, row.subject_name, row.body));
                Assert.Equal(Received, DateTime.FromBinary(row.timestamp));
                // The viewed flag is stored as the integer 1 for true.
                Assert.Equal(1, row.viewed);
                Assert.Null(row.server_id);
                Assert.Equal(5, db.ExecuteScalar<int>("PRAGMA user_version"));

                SqLiteDatabaseManager.Instance.DeleteNotifications(context);
                // The connection opened above sees the deletion made through the manager.
                Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from notifications"));
            }
        }

        // Rows and dialogs fill the views their layouts give: a push log row (unread in orange,
        // a reused row repainted), a server row and the connecting dialog.
        [Fact]
        public void RowsAndDialogsShowTheirDataInTheirLayouts()
        {
            var activity = new Android.App.Activity();
            var messages = new List<INotificationMessage> { Message("Motion detected", viewed: false), Message("Line crossed", viewed: true) };
            var log = new LogListItemAdapter(activity, messages);

            // With a null convertView the adapter inflates a new row.
            var row = log.GetView(0, null, null);
            var body = row.FindViewById<TextView>(Resource.Id.LogListItemText);
            Assert.Equal(("Motion detected", "Office", "Entrance"), (body.Text, row.FindViewById<TextView>(Resource.Id.LogListItemSenderName).Text, row.FindViewById<TextView>(Resource.Id.LogListItemSubjectName).Text));
            Assert.Equal(AColor.Orange.ToArgb(), body.CurrentTextColor);
            // Passing the first row back as convertView makes the adapter reuse it, so the
            // TextView found earlier must now show the read second message in white.
            Assert.Same(row, log.GetView(1, row, null));
            Assert.Equal("Line crossed", body.Text);
            Assert.Equal(AColor.White.ToArgb(), body.CurrentTextColor);

            var servers = ListAdapter.CreateListAdapter(activity, new List<ListItem> { new ListItem("Office", "192.0.2.10:8080", Resource.Drawable.icon) }, ListViewType.Servers);
            var serverRow = servers.GetView(0, null, new LinearLayout(activity));
            Assert.Equal("Office", serverRow.FindViewById<TextView>(Resource.Id.Name).Text);
            Assert.Equal("192.0.2.10:8080", serverRow.FindViewById<TextView>(Resource.Id.SubName).Text);
            Assert.NotNull(serverRow.FindViewById<ImageView>(Resource.Id.Icon).Drawable);

            var connecting = new McProgressDialog(activity);
            connecting.Show();
            // Show creates the dialog, and with it the views of its layout, so the header exists
            // only after that call.
            Assert.Equal(LocalizationResource.Connecting, connecting.FindViewById<TextView>(Resource.Id.connecting_header).Text);
        }

        // A page shown by the activity gets the renderers the Android part registers: a clickable
        // frame is pressed and tapped through its renderer by a touch inside it, and only released
        // by one that ends outside it.
        [Fact]
        public async Task AShownFrameIsTappedThroughTheAndroidPartsRenderer()
        {
            var pressed = Xamarin.Forms.Color.Gray;
            var released = Xamarin.Forms.Color.White;
            var taps = 0;
            var frame = new ClickableFrame { BackgroundColorOnPressed = pressed, BackgroundColorOnReleased = released };
            frame.Tapped += (s, e) => taps++;
            var label = new Label { Text = "Entrance" };
            var page = new ContentPage { Content = new StackLayout { Children = { frame, label } } };
            var appearances = 0;
            page.Appearing += (s, e) => appearances++;

            // Returns once HostActivity.OnCreate has loaded the page.
            await HostActivity.StartAsync(page);

            // Renderers and Android views belong to the main thread, so the checks and touches run
            // there.
            await OnMainThreadAsync(() =>
            {
                Assert.Equal(1, appearances);
                // The label gets the Android part's own LabelRenderer, not the one Forms supplies
                // by default.
                Assert.IsType<android::Brirarel.GUI.Renderers.LabelRenderer>(Platform.GetRenderer(label));
                var renderer = Platform.GetRenderer(frame);
                Assert.IsType<ClickableFrameRenderer>(renderer);
                var view = renderer.View;
                // Bounds of 200x100 put a touch at (100, 50) inside the view and one at (250, 50)
                // outside it.
                view.Layout(0, 0, 200, 100);

                Touch(view, MotionEventActions.Down, 100, 50);
                Assert.Equal(pressed, frame.BackgroundColor);
                Touch(view, MotionEventActions.Up, 100, 50);
                Assert.Equal((released, 1), (frame.BackgroundColor, taps));

                Touch(view, MotionEventActions.Down, 100, 50);
                // An Up at x = 250 lies beyond the 200 width, so the frame returns to its released
                // colour while the tap count stays at 1.
                Touch(view, MotionEventActions.Up, 250, 50);
                Assert.Equal((released, 1), (frame.BackgroundColor, taps));
            });
        }

        /// <summary>
        /// Every message shares the sender names and Received time; only the body and the viewed
        /// flag vary between calls.
        /// </summary>
        private static AndroidNotificationMessage Message(string body, bool viewed) =>
            new AndroidNotificationMessage(Guid.NewGuid(), Guid.NewGuid(), "Office", "Entrance", body, Received, Guid.NewGuid(), NotificationType.CctvServer, null, "operator") { IsViewed = viewed };

        /// <summary>The start of a baseline JPEG: SOI, a JFIF APP0 segment, then the SOF0 frame header.</summary>
        private static byte[] Jpeg(int width, int height) => new byte[]
        {
            0xFF, 0xD8,
            0xFF, 0xE0, 0x00, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0x00, 0x01, 0x01, 0x00, 0x00, 0x01, 0x00, 0x01, 0x00, 0x00,
            0xFF, 0xC0, 0x00, 0x11, 0x08, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width,
            0x03, 0x01, 0x22, 0x00, 0x02, 0x11, 0x01, 0x03, 0x11, 0x01
        };

        /// <summary>
        /// Obtain takes down time, event time, action, x, y and meta state; dispatching sends the
        /// event through the view's touch handling, where the renderer listens.
        /// </summary>
        private static void Touch(Android.Views.View view, MotionEventActions action, float x, float y) =>
            view.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, x, y, 0));

        /// <summary>
        /// sqlite-net maps query columns to properties by name, so these names must match the
        /// select list exactly.
        /// </summary>
        private sealed class NotificationRow
        {
            public string sender_id { get; set; }
            public string sender_name { get; set; }
            public string subject_name { get; set; }
            public string body { get; set; }
            /// <summary>
            /// Holds the DateTime binary form that the test decodes with FromBinary.
            /// </summary>
            public long timestamp { get; set; }
            public int viewed { get; set; }
            public string server_id { get; set; }
        }

        /// <summary>Started as Android starts an activity; it shows the given page as MainActivity shows the app.</summary>
        private sealed class HostActivity : FormsAppCompatActivity
        {
            /// <summary>
            /// Android creates the activity from the Intent itself, so the page cannot go to a
            /// constructor; StartAsync stores it here before starting the activity.
            /// </summary>
            private static Page _page;
            private static TaskCompletionSource<bool> _created;

            public static Task StartAsync(Page page)
            {
                _page = page;
                // Continuations run asynchronously so the awaiting test does not resume inside
                // OnCreate on the main thread.
                _created = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                var context = AndroidApplication.Context;
                context.StartActivity(new Intent(context, typeof(HostActivity)));
                // If OnCreate has not run within 10 seconds the returned task fails with a
                // TimeoutException instead of hanging the test.
                return _created.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                // Forms must be initialised with this activity before the Forms Application is
                // created and loaded, or the page has no platform to render on.
                Forms.Init(this, savedInstanceState);
                LoadApplication(new FormsApplication { MainPage = _page });
                // Completed only after LoadApplication, so the test's renderer lookups find the
                // page already on screen.
                _created.SetResult(true);
            }
        }
    }
}
