/*
 * Runs the assistant's message storage against a real SQLite file in a fresh temporary folder,
 * with the network replaced by a fake proxy. A test pushes a message through the proxy's
 * AssistantMessageReceived event into the SmartAssistant client, then waits for the storage's
 * MessageAdded event before it goes on. Reading through a new storage over the same file stands
 * for a restart. OpenStorage keeps one storage open at a time, and every logger writes into one
 * shared error list that each test checks is empty at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Helpers.Logging;
using Core.Helpers.Rebranding;
using Core.Helpers.SmartAssistant.Communication;
using Core.Helpers.SmartAssistant.Communication.Dto;
using Core.Helpers.SmartAssistant.Communication.NetworkLayer;
using Core.Helpers.SmartAssistant.MessagesStorage;
using Core.Helpers.Storage;
using Newtonsoft.Json.Linq;
using SQLite;
using Xunit;
using SmartAssistantClient = Core.Helpers.SmartAssistant.Communication.SmartAssistant;

namespace Brirarel.Tests
{
    /// <summary>
    /// The chat's history: messages the assistant sends are stored in a SQLite file with their
    /// pictures and quick actions, and read back newest first, 150 at a time, as the chat pages
    /// through them.
    /// </summary>
    public class SmartAssistantStorageTests : IDisposable
    {
        /// <summary>
        /// Raw bytes the sender encodes as Base64; the storage must give back exactly these bytes.
        /// </summary>
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0x4A, 0x46, 0x49, 0x46, 0xFF, 0xD9 };

        /// <summary>
        /// xUnit makes a new instance for each test, so the Guid gives every test its own folder
        /// and database file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brirarel-assistant-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The storage opened last, kept here so OpenStorage and Dispose can close it.
        /// </summary>
        private IterativeMessageStorage _storage;
        /// <summary>
        /// The assistant's logger and every storage's logger share this list, so an error logged
        /// anywhere fails the test's final Assert.Empty.
        /// </summary>
        private readonly List<string> _errors = new List<string>();
        private readonly FakeNetworkProxy _proxy = new FakeNetworkProxy();
        private readonly SmartAssistantClient _assistant;

        public SmartAssistantStorageTests()
        {
            Directory.CreateDirectory(_folder);
            var server = new SelfManagedServer { User = "operator", Password = "secret" };
            // The fake proxy's ConnectAsync completes at once and does not use this address.
            var parameters = new ConnectionParameters("http://127.0.0.1:1/", "device", server, "push", "Android", Brand.Brirarel);
            _assistant = new SmartAssistantClient(_proxy, null, null, null, null, parameters, new RecordingLogger(_errors));
        }

        public void Dispose()
        {
            // Closing the storage first releases the database file before the folder is deleted
            // recursively.
            _storage?.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task MessagesAreKeptWithTheirPicturesAndQuickActions()
        {
            var storage = OpenStorage();
            await ReceiveAsync(storage, new Message
            {
                Author = MessageAuthor.Assistant,
                Text = "Here is the entrance",
                Attachments = new List<Attachment>
                {
                    new Attachment { ContentType = AttachmentType.JpegBase64, Content = Convert.ToBase64String(Jpeg) },
                    new Attachment { ContentType = AttachmentType.HeroCard, Content = JArray.FromObject(new[] { new CardAction { Text = "Next" } }) },
                },
                QuickActions = new List<CardAction>
                {
                    new CardAction { Type = ActionType.ShowCamera, Text = "Show the camera", ThumbnailUrl = "camera.png" },
                    new CardAction { Type = ActionType.ShowAllCommands, Text = "All commands" },
                },
            });
            // Stored after the first message, so it is the newest one.
            await ReceiveAsync(storage, new Message { Author = MessageAuthor.Assistant, Text = "Anything else?" });

            // Read as the chat does after a restart: a new storage over the same file.
            var messages = (await OpenStorage().GetNextMessagesAsync()).ToList();

            // Read newest first: the later message comes first.
            Assert.Equal(new[] { "Anything else?", "Here is the entrance" }, messages.Select(m => m.Text));
            Assert.Empty(messages[0].Attachments);
            Assert.Empty(messages[0].QuickActions);
            // Of the two attachments, only the picture comes back.
            var picture = Assert.Single(messages[1].Attachments);
            // It was sent as JpegBase64 text and comes back as JpegBytes holding the decoded
            // array.
            Assert.Equal(AttachmentType.JpegBytes, picture.ContentType);
            Assert.Equal(Jpeg, Assert.IsType<byte[]>(picture.Content));
            // The missing thumbnail of the second action stays null, and the actions keep their
            // order.
            Assert.Equal(
                new[] { (ActionType.ShowCamera, "Show the camera", "camera.png"), (ActionType.ShowAllCommands, "All commands", (string)null) },
                messages[1].QuickActions.Select(q => (q.Type, q.Text, q.ThumbnailUrl)));
            Assert.All(messages, m => Assert.Equal(MessageAuthor.Assistant, m.Author));
            Assert.Empty(_errors);
        }

        [Fact]
        public async Task HistoryIsReadNewestFirstInPagesOf150()
        {
            var storage = OpenStorage();
            // Stores "#0" to "#159", which is ten more than one page.
            for (var i = 0; i < 160; i++)
                await ReceiveAsync(storage, new Message { Author = MessageAuthor.Assistant, Text = $"#{i}" });

            var reader = OpenStorage();
            var first = (await reader.GetNextMessagesAsync()).Select(m => m.Text).ToList();
            // Range(10, 150) reversed gives "#159" down to "#10", the newest 150 messages.
            Assert.Equal(Enumerable.Range(10, 150).Reverse().Select(i => $"#{i}"), first);

            // A message that arrives while the chat is open is shown at once, so the next page
            // goes on from where the first one stopped.
            await ReceiveAsync(reader, new Message { Author = MessageAuthor.Assistant, Text = "#160" });
            // "#160" does not move the paging, so this page is the ten oldest left, "#9" to "#0".
            var second = (await reader.GetNextMessagesAsync()).Select(m => m.Text).ToList();
            Assert.Equal(Enumerable.Range(0, 10).Reverse().Select(i => $"#{i}"), second);
            // With every message read, a further call returns an empty page.
            Assert.Empty(await reader.GetNextMessagesAsync());

            // Clearing the history empties it and starts paging again from the newest message.
            await reader.ClearAsync();
            // After ClearAsync the same storage finds nothing to read.
            Assert.Empty(await reader.GetNextMessagesAsync());
            await ReceiveAsync(reader, new Message { Author = MessageAuthor.Assistant, Text = "after clear" });
            // A new storage sees only the message stored after the clear, so the earlier rows are
            // gone from the file.
            Assert.Equal(new[] { "after clear" }, (await OpenStorage().GetNextMessagesAsync()).Select(m => m.Text));
            Assert.Empty(_errors);
        }

        /// <summary>
        /// One storage listens to the assistant at a time, as in the app: the one before is closed.
        /// </summary>
        private IterativeMessageStorage OpenStorage()
        {
            // The previous storage is disposed before a new one is made over the same file.
            _storage?.Dispose();
            _storage = new IterativeMessageStorage(_assistant, new FileSqLite(Path.Combine(_folder, "storage.db")), new RecordingLogger(_errors));
            return _storage;
        }

        /// <summary>
        /// The assistant hands the message on to the storage; this waits until it is stored.
        /// </summary>
        private async Task ReceiveAsync(IterativeMessageStorage storage, Message message)
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline on
            // the thread that raises MessageAdded.
            var added = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<Message> onAdded = (sender, m) => added.TrySetResult(m);
            // Subscribing before Receive means an event raised synchronously inside Receive is
            // still caught.
            storage.MessageAdded += onAdded;
            try
            {
                _proxy.Receive(message);
                // Assert.Same requires the very object that was received, and the ten-second
                // WaitAsync turns a missing event into a TimeoutException instead of a hang.
                Assert.Same(message, await added.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Removing the handler keeps later calls on the same storage from piling up
                // handlers for finished sources.
                storage.MessageAdded -= onAdded;
            }
        }

        private class FileSqLite : ISqLite
        {
            private readonly string _path;

            public FileSqLite(string path) => _path = path;

            /// <summary>
            /// Each call opens a new connection on the same path, so every storage made by
            /// OpenStorage reads and writes the one file.
            /// </summary>
            public SQLiteConnection GetSqLiteConnection() => new SQLiteConnection(_path);
        }

        private class FakeNetworkProxy : ISmartAssistantNetworkProxy
        {
            public event EventHandler<Message> AssistantMessageReceived;
            /// <summary>
            /// Empty accessors drop every subscription, so these events never fire in the tests.
            /// </summary>
            public event EventHandler<Guid> ViewsRequested { add { } remove { } }
            public event EventHandler<Guid> SystemsRequested { add { } remove { } }
            public event EventHandler Reconnected { add { } remove { } }
            public event EventHandler ConnectionLost { add { } remove { } }

            /// <summary>
            /// Raises the event synchronously on the caller's thread, and does nothing if no one is
            /// subscribed.
            /// </summary>
            public void Receive(Message message) => AssistantMessageReceived?.Invoke(this, message);

            public Task ConnectAsync(ConnectionParameters connectionParameters) => Task.CompletedTask;
            public Task SendMessageAsync(Message assistantRequest) => Task.CompletedTask;
            public Task SendViewsAsync(Guid requestId, List<View> views) => Task.CompletedTask;
            public Task SendSystemsAsync(Guid requestId, List<Core.Helpers.SmartAssistant.Communication.Dto.System> systems) => Task.CompletedTask;
            public Task<string> GetSpeechServicesKeyAsync() => Task.FromResult<string>(null);
        }

        private class RecordingLogger : ILogger
        {
            private readonly List<string> _errors;

            public RecordingLogger(List<string> errors) => _errors = errors;

            public Task PackLogsToZipFileAsync(string destinationLogFileFullName) => Task.CompletedTask;

            public void LogError(Exception ex, string typeId, string info, bool isVisibleForUser = false)
            {
                // The lock guards the shared list, since loggers that write to it may be called
                // from different threads.
                lock (_errors)
                    _errors.Add($"{info}: {ex}");
            }

            public void LogError(string typeId, string errorMessage)
            {
                lock (_errors)
                    _errors.Add(errorMessage);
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
