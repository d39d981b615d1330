/*
 * Sends alarm pushes through the Android receiver service in a process state with no app
 * container, then checks where each alarm ends up. The constructor points both data variables at a
 * fresh temporary folder and clears App.AppContainer. Dispose closes the database opened for that
 * folder, puts back the container and the variables, and deletes the folder. The test saves
 * servers through ServersStorage, builds FCM-shaped messages with Push and hands them to the
 * service. It then reads the notifications table directly with NotificationRows and waits for the
 * in-app broadcast from AndroidPushNotificationService.
 */
extern alias android;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using android::Brirarel.Notifications;
using android::Brirarel.Storage;
using Core.Helpers;
using Core.Helpers.PushNotification;
using Core.Helpers.Storage;
using Firebase.Messaging;
using Xunit;
using AndroidApplication = Android.App.Application;
using AndroidApplicationManager = android::Manager.AndroidApplicationManager;

namespace Brirarel.Tests
{
    /// <summary>
    /// A push as FCM hands it to the Android part: the data keys a server sends, received by a
    /// process the app's screens have not started (no app container), its data in a temporary folder.
    /// </summary>
    [Collection(AndroidHostDataFolder.Name)]
    public class PushReceiveTests : IDisposable
    {
        /// <summary>
        /// Both variables get the same temporary folder, so data written under either root lands in
        /// the one folder that Dispose deletes.
        /// </summary>
        private const string DataVariable = "BRIRAREL_DATA";
        private const string PersonalVariable = "XDG_DOCUMENTS_DIR";
        /// <summary>
        /// A fixed channel id, so stored rows and journal messages can be matched against it.
        /// </summary>
        private static readonly Guid Entrance = Guid.Parse("a1b2c3d4-0000-4000-8000-000000000001");
        /// <summary>
        /// ToBinary keeps the UTC kind, so the value sent in Push and read back with FromBinary
        /// compares equal to this one.
        /// </summary>
        private static readonly DateTime Sent = new DateTime(2026, 3, 14, 9, 26, 53, DateTimeKind.Utc);

        /// <summary>
        /// Field initializers run before the constructor body, so these capture the values as they
        /// were before the test changed them. A null captured here makes Dispose remove the
        /// variable again.
        /// </summary>
        private readonly string _previousDataFolder = Environment.GetEnvironmentVariable(DataVariable);
        private readonly string _previousPersonal = Environment.GetEnvironmentVariable(PersonalVariable);
        private readonly DryIoc.IContainer _previousContainer = App.AppContainer;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own uniquely named
        /// folder.
        /// </summary>
        private readonly string _dataFolder = Path.Combine(Path.GetTempPath(), "brirarel-push-" + Guid.NewGuid().ToString("N"));

        public PushReceiveTests()
        {
            Directory.CreateDirectory(_dataFolder);
            Environment.SetEnvironmentVariable(DataVariable, _dataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _dataFolder);
            // With no container, the receiver service runs as it would in a process that none of
            // the app's screens started.
            App.AppContainer = null;
        }

        public void Dispose()
        {
            // As when the process ends: the next one opens the database of its own data folder.
            SqLiteDatabaseManager.Instance.GetDatabase(AndroidApplication.Context)?.Close();
            App.AppContainer = _previousContainer;
            Environment.SetEnvironmentVariable(DataVariable, _previousDataFolder);
            Environment.SetEnvironmentVariable(PersonalVariable, _previousPersonal);
            // The check is needed because Directory.Delete throws when the folder is missing; the
            // recursive delete also removes the database files.
            if (Directory.Exists(_dataFolder))
                Directory.Delete(_dataFolder, true);
        }

        // An alarm naming a kept server with push on is stored in the notifications table and, through
        // the in-app broadcast, in the journal, under that server; one naming a server with push off,
        // or a server the app does not keep, is stored nowhere.
        [Fact]
        public async Task AnAlarmIsStoredForTheServerItNames()
        {
            // Fresh ids, so no server left from another run can match one of them.
            var officeId = Guid.NewGuid();
            var archiveId = Guid.NewGuid();
            var storage = new ServersStorage(AndroidApplicationManager.Log);
            storage.SaveServer(Server("Office", officeId, isPushActive: true));
            storage.SaveServer(Server("Archive", archiveId, isPushActive: false));
            // The Guid suffixes make the bodies unique, so the body filter below picks only this
            // test's rows.
            var alarm = "Motion detected " + Guid.NewGuid();
            var pushOff = "Line crossed " + Guid.NewGuid();
            var unknown = "Door opened " + Guid.NewGuid();

            var service = new PushNotificationsReceiverService();
            // Continuations run asynchronously, so the awaiting test does not resume inline on the
            // thread that raises the event.
            var journaled = new TaskCompletionSource<INotificationMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only the kept server's alarm completes the task. TrySetResult makes a repeated
            // broadcast a no-op instead of throwing.
            Action<INotificationMessage> onJournaled = message =>
            {
                if (message.Body == alarm)
                    journaled.TrySetResult(message);
            };
            // The handler is subscribed before any push is sent, so a broadcast raised during
            // OnMessageReceived is not missed. The finally block unsubscribes it from the shared
            // Instance.
            AndroidPushNotificationService.Instance.PushNotificationReceived += onJournaled;
            try
            {
                service.OnMessageReceived(Push(officeId, "operator", alarm));
                service.OnMessageReceived(Push(archiveId, "operator", pushOff));
                // A fresh server id that no stored server has. The null user name leaves the
                // UserName key out of the data.
                service.OnMessageReceived(Push(Guid.NewGuid(), null, unknown));

                var rows = NotificationRows().Where(row => row.Body == alarm || row.Body == pushOff || row.Body == unknown).ToList();
                // Exactly one matching row proves that the push-off server and the unknown server
                // stored nothing.
                var row = Assert.Single(rows);
                Assert.Equal((officeId.ToString(), "Office"), (row.SenderId, row.SenderName));
                Assert.Equal((Entrance.ToString(), "Entrance"), (row.SubjectId, row.SubjectName));
                // The timestamp column holds the ToBinary value as it was sent.
                Assert.Equal(Sent, DateTime.FromBinary(row.Timestamp));

                // The broadcast may arrive after OnMessageReceived returns, so the test waits for
                // it. WaitAsync throws TimeoutException after ten seconds.
                var message = await journaled.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal((officeId, Entrance, NotificationType.CctvServer), (message.SenderId, message.SubjectId, message.NotificationType));
                var journal = new AndroidPushNotificationsStorage().GetAll().Select(m => m.Body).ToList();
                Assert.Contains(alarm, journal);
                Assert.DoesNotContain(pushOff, journal);
                Assert.DoesNotContain(unknown, journal);
            }
            finally
            {
                AndroidPushNotificationService.Instance.PushNotificationReceived -= onJournaled;
            }
        }

        /// <summary>A server the app has connected to: its configuration names it and allows push.</summary>
        private static SelfManagedServer Server(string name, Guid serverId, bool isPushActive)
        {
            var server = new SelfManagedServer
            {
                ServersStorageId = Guid.NewGuid(),
                Name = name,
                IpAddress = "http://192.0.2.10:8080",
                User = "operator",
                Password = "operator",
                IsPushNotificationActive = isPushActive
            };
            server.ServerConfig.ServerId = serverId;
            // Both servers allow push in their configuration, so only IsPushNotificationActive
            // tells them apart.
            server.ServerConfig.EnabledFeatures.CanReceivePush = true;
            return server;
        }

        /// <summary>The data of a video server's alarm push (notes: the push payload keys).</summary>
        private static RemoteMessage Push(Guid serverId, string userName, string text)
        {
            var builder = new RemoteMessage.Builder("brirarel")
                .AddData("NotificationType", "CctvServer")
                .AddData("ServerId", serverId.ToString())
                .AddData("ChannelId", Entrance.ToString())
                .AddData("ChannelName", "Entrance")
                .AddData("MessageText", text)
                .AddData("DateTime", Sent.ToBinary().ToString());
            // A null user name omits the key altogether rather than sending it empty.
            if (userName != null)
                builder.AddData("UserName", userName);
            return builder.Build();
        }

        /// <summary>The notifications table, read through the app's own database connection.</summary>
        private static List<NotificationRow> NotificationRows()
        {
            var rows = new List<NotificationRow>();
            var db = SqLiteDatabaseManager.Instance.GetDatabase(AndroidApplication.Context);
            // The column order is fixed here, so GetString indexes 0 to 5 map onto the row's
            // properties below.
            var cursor = db.RawQuery("select sender_id, sender_name, subject_id, subject_name, body, timestamp from notifications", null);
            try
            {
                // MoveToFirst returns false on an empty table, so the loop is skipped and an empty
                // list comes back.
                for (var more = cursor.MoveToFirst(); more; more = cursor.MoveToNext())
                {
                    rows.Add(new NotificationRow
                    {
                        SenderId = cursor.GetString(0),
                        SenderName = cursor.GetString(1),
                        SubjectId = cursor.GetString(2),
                        SubjectName = cursor.GetString(3),
                        Body = cursor.GetString(4),
                        Timestamp = long.Parse(cursor.GetString(5))
                    });
                }
            }
            finally
            {
                // The cursor is closed even if parsing throws. The database itself stays open,
                // because the app shares that connection; Dispose closes it.
                cursor.Close();
            }
            return rows;
        }

        private sealed class NotificationRow
        {
            public string SenderId { get; set; }
            public string SenderName { get; set; }
            public string SubjectId { get; set; }
            public string SubjectName { get; set; }
            public string Body { get; set; }
            public long Timestamp { get; set; }
        }
    }
}
