/*
 * Checks that the app moves servers and views from old preference files and an old SQLite file
 * into its servers storage. The app is started on the Android main thread the way its host starts
 * it. The constructor points the data and personal folder variables at a fresh temporary folder,
 * and the test writes the old data there before starting the app. Dispose restores the variables,
 * the Forms application and the container saved by the field initializers, then deletes the
 * folder. WaitForMigrationAsync polls the container the started app builds until the expected
 * servers and the last migration flag appear, so the assertions do not depend on when the takeover
 * finishes.
 */
extern alias android;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Core.Helpers;
using Core.Helpers.Helpers;
using Core.Helpers.Storage;
using DryIoc;
using SQLite;
using Xunit;
using AndroidApplication = Android.App.Application;
using BrirarelApp = android::Brirarel.BrirarelApp;
using MainActivity = android::Brirarel.MainActivity;
using FormsApplication = Xamarin.Forms.Application;
using ObsoleteSqLiteDatabaseManager = android::Brirarel.Migration.ObsoleteSqLiteDatabaseManager;
using PreferenceManager = Android.Preferences.PreferenceManager;

namespace Brirarel.Tests
{
    /// <summary>
    /// The app started as its host starts it, over the data an earlier version left in a temporary
    /// data folder (which is also the personal folder).
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class ServersMigrationTests : IDisposable
    {
        /// <summary>
        /// Names of the process-wide variables the constructor overwrites and Dispose puts back.
        /// </summary>
        private const string DataVariable = "BRIRAREL_DATA";
        private const string PersonalVariable = "XDG_DOCUMENTS_DIR";
        /// <summary>
        /// Fixed camera ids, so the old data and the assertions name the same channels; only their
        /// identity matters.
        /// </summary>
        private static readonly Guid Entrance = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001");
        private static readonly Guid Parking = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000002");
        private static readonly Guid Gate = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000003");

        /// <summary>
        /// These initializers run before the constructor body changes anything, so they hold what
        /// other tests in the collection see and what Dispose restores.
        /// </summary>
        private readonly string _previousDataFolder = Environment.GetEnvironmentVariable(DataVariable);
        private readonly string _previousPersonal = Environment.GetEnvironmentVariable(PersonalVariable);
        /// <summary>
        /// Kept so WaitForMigrationAsync can tell the container the started app builds from one
        /// left over by an earlier test.
        /// </summary>
        private readonly IContainer _previousContainer = App.AppContainer;
        private readonly FormsApplication _previousApplication = FormsApplication.Current;
        /// <summary>
        /// A new folder for each test instance, so data from another run never takes part in the
        /// migration.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "brirarel-migration-" + Guid.NewGuid().ToString("N"));

        public ServersMigrationTests()
        {
            // Created before the app starts, because WriteOldDatabase writes the db file straight
            // into it.
            Directory.CreateDirectory(_dataFolder);
            Environment.SetEnvironmentVariable(DataVariable, _dataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _dataFolder);
        }

        public void Dispose()
        {
            // As when the process ends: the app, its container and its database go.
            ObsoleteSqLiteDatabaseManager.Instance.GetDatabase(AndroidApplication.Context)?.Close();
            // These run after the database is closed and undo the setup in the reverse order of
            // its effects.
            FormsApplication.Current = _previousApplication;
            App.AppContainer = _previousContainer;
            Environment.SetEnvironmentVariable(DataVariable, _previousDataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _previousPersonal);
            // The recursive delete comes last, after the connection above is closed, so the db
            // file is no longer held open.
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
        }

        // A server kept in the old preferences (with its view, the last one shown) and one kept in
        // the old database (with its view) are in the servers storage once the app has started;
        // the demo server is not taken over, and each step is marked done.
        [Fact]
        public async Task TheAppTakesOverTheServersOfTheOldStorage()
        {
            // Fresh ids for each run: office, oldDemo and hall go into the preferences; warehouse
            // and yard go into the database.
            var office = Guid.NewGuid();
            var oldDemo = Guid.NewGuid();
            var hall = Guid.NewGuid();
            var warehouse = Guid.NewGuid();
            var yard = Guid.NewGuid();
            WriteOldPreferences(office, oldDemo, hall);
            WriteOldDatabase(warehouse, yard);

            // The old data is already on disk when the app starts, so it is present whenever the
            // takeover looks for it.
            await StartAppAsync();

            // Only office and warehouse are waited for; oldDemo must stay absent, so waiting for
            // it would always run to the deadline.
            var servers = await WaitForMigrationAsync(office, warehouse);
            Assert.DoesNotContain(servers, s => s.ServersStorageId == oldDemo);

            // Assert.Single with a predicate also fails if the same server was taken over twice.
            var fromPreferences = Assert.Single(servers, s => s.ServersStorageId == office);
            Assert.Equal(("Office", "http://192.0.2.10:8080", "operator", "operator"),
                (fromPreferences.Name, fromPreferences.IpAddress, fromPreferences.User, fromPreferences.Password));
            var hallView = Assert.Single(fromPreferences.Views);
            Assert.Equal((hall, "Hall", GridType.Four), (hallView.ViewId, hallView.ViewName, hallView.GridType));
            // Only positions 0 and 2 were written (Dict00Pos0, Dict00Pos2), so position 1 must
            // stay absent rather than be filled.
            Assert.Equal(new Dictionary<int, Guid> { [0] = Entrance, [2] = Parking }, hallView.Cameras);
            // last_shown_grid_id named hall, so the server that owns that view keeps it as its
            // last view.
            Assert.Equal(hall, fromPreferences.LastViewId);

            var fromDatabase = Assert.Single(servers, s => s.ServersStorageId == warehouse);
            Assert.Equal(("Warehouse", "https://192.0.2.20:8443", "ivanov"), (fromDatabase.Name, fromDatabase.IpAddress, fromDatabase.User));
            // use_ad, use_push and use_ssl were written as 1 and are expected to map to these
            // three flags.
            Assert.True(fromDatabase.IsSecureConnection && fromDatabase.IsActiveDirectoryUser && fromDatabase.IsPushNotificationActive);
            var yardView = Assert.Single(fromDatabase.Views);
            // The text 'Six' in the type column gives GridType.Six, and the pivot row at position
            // 0 supplies Gate.
            Assert.Equal((yard, "Yard", GridType.Six, Gate), (yardView.ViewId, yardView.ViewName, yardView.GridType, yardView.Cameras[0]));
            // Nothing in the database names a last view, so it is expected to stay Guid.Empty.
            Assert.Equal(Guid.Empty, fromDatabase.LastViewId);

            var flags = PreferenceManager.GetDefaultSharedPreferences(AndroidApplication.Context);
            // Each step is expected to write its own flag as 1; with the default of 0, a missing
            // flag fails the tuple comparison.
            Assert.Equal((1, 1, 1), (flags.GetInt("migrated", 0), flags.GetInt("migrated_from_database", 0), flags.GetInt("migrated_from_json", 0)));
        }

        /// <summary>
        /// The "Servers" and "Views" preferences as versions before the database wrote them: a server
        /// with a four-camera view, and the demo server.
        /// </summary>
        private static void WriteOldPreferences(Guid office, Guid oldDemo, Guid hall)
        {
            var context = AndroidApplication.Context;
            // Server keys carry the index as a suffix, with Count giving how many there are; index
            // 1 has isDemo1 set and must be left out. Commit writes synchronously, so the file is
            // complete before the app starts.
            context.GetSharedPreferences("Servers", FileCreationMode.Private).Edit()
                .PutInt("Count", 2)
                .PutString("Address0", "http://192.0.2.10:8080").PutString("User0", "operator").PutString("Password0", "operator")
                .PutString("ServerName0", "Office").PutString("SenderId0", Guid.NewGuid().ToString()).PutString("Guid0", office.ToString())
                .PutString("Address1", "http://demo.brirarel.com:8080").PutString("User1", "demo").PutString("Password1", string.Empty)
                .PutString("ServerName1", "Demo").PutBoolean("isDemo1", true).PutString("Guid1", oldDemo.ToString())
                .Commit();
            // View keys are indexed by server, then view (ViewName00 is server 0, view 0), and
            // Dict00PosN maps grid position N to a camera id.
            context.GetSharedPreferences("Views", FileCreationMode.Private).Edit()
                .PutInt("CountServ", 1).PutString("ServerId0", office.ToString()).PutInt("CountViews0", 1)
                .PutString("ViewName00", "Hall").PutString("ViewId00", hall.ToString()).PutInt("ViewGreed00", (int)GridType.Four)
                .PutString("Dict00Pos0", Entrance.ToString()).PutString("Dict00Pos2", Parking.ToString())
                .PutString("last_shown_grid_id", hall.ToString())
                .Commit();
        }

        /// <summary>
        /// The tables of the database versions 3.x kept in the personal folder ("db"), with one server
        /// and its six-camera view.
        /// </summary>
        private void WriteOldDatabase(Guid warehouse, Guid yard)
        {
            // The connection is disposed at the end of the using block, so the app can open the
            // file itself.
            using (var db = new SQLiteConnection(Path.Combine(_dataFolder, "db")))
            {
                // Every table of that layout is created, even those left without rows.
                db.Execute("create table servers (_id integer primary key autoincrement, guid text, sender_id text, name text, url text, login text, " +
                           "password text, is_demo integer, is_vestademo integer, use_ad integer, use_push integer, use_ssl integer, can_ptz integer, " +
                           "can_receive_sound integer, can_get_profiles integer)");
                db.Execute("create table grids (_id integer primary key autoincrement, server_id integer, guid text, name text, type text, is_server_view integer)");
                db.Execute("create table cameras (_id integer primary key autoincrement, server_id integer, security_object_id integer, is_disabled integer, " +
                           "is_sound_on integer, is_ptz_on integer, archive_enabled integer, realtime_allowed integer, archive_allowed integer, " +
                           "main_stream_format text, alternative_stream_format text, main_stream_rotation_mode text, alternative_stream_rotation_mode text, " +
                           "guid text, camera_name text, index_in_configuration integer)");
                db.Execute("create table secobjects (_id integer primary key autoincrement, server_id integer, guid text, secobject_name text, parent_id integer)");
                db.Execute("create table grids_cameras_pivot_table (_id integer primary key autoincrement, camera_id text, grid_id integer, camera_position integer, server_id integer)");
                db.Execute("create table attached_servers_table (_id integer primary key autoincrement, attached_server_id text, attached_server_name text, " +
                           "attached_server_url text, main_server_id integer)");

                // The other inserts use server_id 1, which is the _id autoincrement gives this
                // first row in an empty table.
                db.Execute("insert into servers (guid, sender_id, name, url, login, password, is_demo, is_vestademo, use_ad, use_push, use_ssl, can_ptz, " +
                           "can_receive_sound, can_get_profiles) values (?, ?, 'Warehouse', 'https://192.0.2.20:8443', 'ivanov', 'Secret+1/2=', 0, 0, 1, 1, 1, 1, 0, 1)",
                    warehouse.ToString(), Guid.NewGuid().ToString());
                db.Execute("insert into grids (server_id, guid, name, type, is_server_view) values (1, ?, 'Yard', 'Six', 0)", yard.ToString());
                // camera_id holds the camera Guid as text, while grid_id 1 points at the Yard row.
                db.Execute("insert into grids_cameras_pivot_table (camera_id, grid_id, camera_position, server_id) values (?, 1, 0, 1)", Gate.ToString());
                db.Execute("PRAGMA user_version = 4");
            }
        }

        /// <summary>As the host starts the app: the Application, then its launcher activity.</summary>
        private static Task StartAppAsync()
        {
            // RunContinuationsAsynchronously keeps the awaiting test from resuming on the main
            // looper inside SetResult or SetException.
            var started = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The application and its activity are created on the main looper's thread, as the
            // host does, and the outcome is passed back through the completion source.
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    // With IntPtr.Zero and DoNotTransfer, the managed application object is built
                    // without a Java handle, so OnCreate is called by hand.
                    var application = new BrirarelApp(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                    application.OnCreate();
                    application.StartActivity(new Intent(application, typeof(MainActivity)));
                    started.SetResult(true);
                }
                catch (Exception e)
                {
                    // The exception goes to the awaiting test instead of being lost on the looper
                    // thread.
                    started.SetException(e);
                }
            });
            // WaitAsync faults the task with a TimeoutException if the posted work has not
            // finished within 20 seconds.
            return started.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// The servers in the app's storage once these are among them and the last step is marked
        /// done (the marks are written after the servers), or when time is up.
        /// </summary>
        private async Task<List<IServer>> WaitForMigrationAsync(params Guid[] expected)
        {
            var flags = PreferenceManager.GetDefaultSharedPreferences(AndroidApplication.Context);
            // A wall-clock deadline rather than a count of tries, so slow resolves still get the
            // full 20 seconds.
            var deadline = DateTime.UtcNow.AddSeconds(20);
            var servers = new List<IServer>();
            while (DateTime.UtcNow < deadline)
            {
                // Read on each pass because the started app replaces it; the container saved
                // before start is skipped, so an earlier test's storage is never read.
                var container = App.AppContainer;
                if (container != null && container != _previousContainer)
                {
                    servers = container.Resolve<IServersStorage>().GetAllServers().ToList();
                    // Both conditions must hold, since the servers can be present before the flags
                    // are written.
                    if (expected.All(id => servers.Any(s => s.ServersStorageId == id)) && flags.GetInt("migrated_from_json", 0) == 1)
                        break;
                }
                await Task.Delay(100);
            }
            // On timeout this is the last list read, or an empty one if no new container appeared,
            // and the caller's assertions then fail.
            return servers;
        }
    }
}
