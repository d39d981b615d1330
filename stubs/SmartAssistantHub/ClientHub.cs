// Stand-in for the smart assistant behind the SignalR 2 hub "ClientHub". It takes the client's calls
// (SendMessageToSmartAssistant, SendViews, SendSystems, GetSpeechServicesTokenAsync) and makes the
// server's (SendMessageToUser, GetViews, GetSystems), answering from what the client sent it: the views
// and systems it reported, its texts, photos and actions; and from the cameras of the channels file it
// was given, if any (the video server stand-in's channels.json), whose ids it shows. The JSON has the
// shapes of the client's Dto classes (Message, CardAction, Attachment, View, System), names as the
// properties, enums as names.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace SmartAssistantHub
{
    /// <summary>
    /// A hub call that can't be served; its message goes back to the client as the call's error.
    /// </summary>
    internal sealed class HubMethodException : Exception
    {
        public HubMethodException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The hub of one connection and what it has learnt from its client.
    /// </summary>
    internal sealed class ClientHub
    {
        /// <summary>
        /// How long the greeting waits for the client's views and systems before it goes without them.
        /// </summary>
        private static readonly TimeSpan GreetingWait = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Words that make a text about a person, as the client's face quick commands are.
        /// </summary>
        private static readonly HashSet<string> PersonWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "face", "person", "person's", "photo", "they", "who", "whom"
        };

        private readonly object _gate = new object();
        private readonly ClientConnection _connection;
        private readonly Action<HubCall> _recordCall;
        private readonly Dictionary<Guid, TaskCompletionSource> _requests = new Dictionary<Guid, TaskCompletionSource>();
        private readonly IReadOnlyList<(Guid Id, string Name)> _cameras;
        private List<(Guid Id, string Name)> _views = new List<(Guid, string)>();
        private List<(Guid Id, string Name)> _systems = new List<(Guid, string)>();
        private string? _person;
        private bool _awaitingPhoto;

        public ClientHub(ClientConnection connection, Action<HubCall> recordCall, IReadOnlyList<(Guid Id, string Name)> cameras)
        {
            _connection = connection;
            _recordCall = recordCall;
            _cameras = cameras;
        }

        /// <summary>
        /// Runs a client's call and gives its result (null for none). Names match case-insensitively,
        /// as SignalR 2 resolves hub methods.
        /// </summary>
        public JsonNode? Invoke(string method, JsonArray arguments)
        {
            _recordCall(new HubCall(_connection.Id, _connection.Parameter("UserName"), method, arguments.ToJsonString()));
            switch (method.ToLowerInvariant())
            {
                case "sendmessagetosmartassistant" when arguments.Count == 1 && arguments[0] is JsonObject message:
                    OnMessage(message);
                    return null;
                case "sendviews" when arguments.Count == 2:
                    OnListAnswer(arguments[0], arguments[1], list => _views = list);
                    return null;
                case "sendsystems" when arguments.Count == 2:
                    OnListAnswer(arguments[0], arguments[1], list => _systems = list);
                    return null;
                case "getspeechservicestokenasync" when arguments.Count == 0:
                    // There are no speech services here: no key, which the client receives as null.
                    return null;
                default:
                    throw new HubMethodException($"'{method}' method could not be resolved.");
            }
        }

        private static JsonObject CardAction(string type, string? text = null) =>
            new JsonObject { ["Type"] = type, ["Text"] = text, ["ThumbnailUrl"] = null };

        private static JsonObject Attachment(string contentType, JsonNode? content) =>
            new JsonObject { ["ContentType"] = contentType, ["Content"] = content };

        /// <summary>
        /// Whether the text names the thing as a whole word or words, in any case.
        /// </summary>
        private static bool Mentions(string text, string name) =>
            name.Trim().Length > 0
            && Regex.IsMatch(text, @"(?<![\p{L}\p{N}])" + Regex.Escape(name.Trim()) + @"(?![\p{L}\p{N}])", RegexOptions.IgnoreCase);

        private static string Names(IEnumerable<(Guid Id, string Name)> items) => string.Join(", ", items.Select(i => i.Name));

        /// <summary>
        /// Views or systems the client sent as [{"Id":guid,"Name":text}] for a GetViews or GetSystems.
        /// They replace what was known; the request they answer, if still awaited, is done.
        /// </summary>
        private void OnListAnswer(JsonNode? requestId, JsonNode? list, Action<List<(Guid, string)>> store)
        {
            var items = new List<(Guid, string)>();
            foreach (var item in list as JsonArray ?? throw new HubMethodException("Expected a list of {Id, Name}."))
            {
                if (!Guid.TryParse((string?)item?["Id"], out var id))
                {
                    throw new HubMethodException("Each item needs an Id that is a GUID.");
                }

                items.Add((id, (string?)item?["Name"] ?? string.Empty));
            }

            TaskCompletionSource? request = null;
            lock (_gate)
            {
                store(items);
                if (Guid.TryParse((string?)requestId, out var id) && _requests.Remove(id, out request))
                {
                    // Answered below, outside the lock.
                }
            }

            request?.TrySetResult();
        }

        /// <summary>
        /// Asks the client for its views or systems; the task ends when it answers.
        /// </summary>
        private Task Request(string method)
        {
            var requestId = Guid.NewGuid();
            var answered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_gate)
            {
                _requests[requestId] = answered;
            }

            _connection.InvokeClient(method, requestId.ToString());
            return answered.Task;
        }

        /// <summary>
        /// One message from the user, answered by the first rule it meets.
        /// </summary>
        private void OnMessage(JsonObject message)
        {
            var text = ((string?)message["Text"] ?? string.Empty).Trim();
            var photo = (message["Attachments"] as JsonArray)?.OfType<JsonObject>()
                .FirstOrDefault(a => (string?)a["ContentType"] is "image/jpeg" or "JpegBytes");

            lock (_gate)
            {
                var awaitedPhoto = _awaitingPhoto;
                _awaitingPhoto = false;
                var namedView = _views.Where(v => Mentions(text, v.Name)).OrderByDescending(v => v.Name.Length).FirstOrDefault();
                var namedCamera = _cameras.Where(c => Mentions(text, c.Name)).OrderByDescending(c => c.Name.Length).FirstOrDefault();

                if ((string?)message["Action"]?["Type"] == "ClearContext")
                {
                    Reply(message, _person != null ? $"Okay, I have put {_person} aside." : "There was no person to put aside.",
                        CardAction("ClearContext"));
                    _person = null;
                }
                else if (photo != null)
                {
                    AnswerPhoto(message, (string?)photo["Content"]);
                }
                else if (text == "/start")
                {
                    var views = Request("GetViews");
                    var systems = Request("GetSystems");
                    _ = GreetAsync(message, Task.WhenAll(views, systems));
                }
                else if (text.Length == 0)
                {
                    // Nothing to answer.
                }
                else if (Mentions(text, "help") || Mentions(text, "what can you do"))
                {
                    var quickActions = new JsonArray(_views.Take(6).Select(v => (JsonNode)CardAction("ImBack", "Show view " + v.Name)).ToArray());
                    Reply(message, "Here is what you can ask me.", null, Attachment("application/herocard", ContextPrompts()), quickActions);
                }
                else if (namedCamera.Name != null && (namedView.Name == null || Mentions(text, "camera")))
                {
                    // A camera and a view of the same name: the view, unless the text asks for a camera.
                    Reply(message, $"Showing camera \"{namedCamera.Name}\".", CardAction("ShowCamera", namedCamera.Id.ToString()));
                }
                else if (namedView.Name != null)
                {
                    Reply(message, $"Showing view \"{namedView.Name}\".", CardAction("ShowView", namedView.Id.ToString()));
                }
                else if (Mentions(text, "view") || Mentions(text, "views"))
                {
                    if (_views.Count == 0)
                    {
                        Reply(message, "You have no views that I know of.");
                    }
                    else
                    {
                        var prompts = new JsonArray(_views.Take(6).Select(v => (JsonNode)CardAction("ImBack", "Show view " + v.Name)).ToArray());
                        Reply(message, $"Which view? You have: {Names(_views)}.", CardAction("EnableMicrophone"),
                            Attachment("application/herocard", prompts));
                    }
                }
                else if (Mentions(text, "system") || Mentions(text, "report") || _systems.Any(s => Mentions(text, s.Name)))
                {
                    Reply(message, SystemReport(text));
                }
                else if (Regex.Split(text, @"[^\p{L}']+").Any(PersonWords.Contains))
                {
                    if (_person == null)
                    {
                        _awaitingPhoto = true;
                        Reply(message, "Whom do you mean? Show me a photo of the person.", CardAction("OpenPhoto"));
                    }
                    else
                    {
                        Reply(message, $"About {_person}: \"{text}\". I have nothing on record for them yet.");
                    }
                }
                else if (awaitedPhoto)
                {
                    Reply(message, $"No photo, then (\"{text}\").");
                }
                else
                {
                    Reply(message, $"I understood: \"{text}\".");
                }
            }
        }

        /// <summary>
        /// A JPEG photo, base64, becomes the person in context, named by its content.
        /// </summary>
        private void AnswerPhoto(JsonObject message, string? base64)
        {
            var bytes = new byte[((base64?.Length ?? 0) * 3 / 4) + 3];
            if (base64 == null || !Convert.TryFromBase64String(base64, bytes, out var length)
                || length < 3 || bytes[0] != 0xFF || bytes[1] != 0xD8 || bytes[2] != 0xFF)
            {
                Reply(message, "I can't read that photo: it is not a JPEG image.");
                return;
            }

            _person = "Person " + Convert.ToHexString(SHA256.HashData(bytes.AsSpan(0, length)), 0, 4);
            Reply(message, $"This is {_person} (a photo of {length} bytes). What would you like to know?",
                CardAction("EnableMicrophone"), Attachment("application/facecontext", _person));
        }

        private async Task GreetAsync(JsonObject message, Task answers)
        {
            try
            {
                await answers.WaitAsync(GreetingWait);
            }
            catch (TimeoutException)
            {
                // Greets with what has come.
            }

            lock (_gate)
            {
                _requests.Clear();
                var views = _views.Count > 0 ? $"I can show your views: {Names(_views)}." : "I don't see any views of yours.";
                var systems = _systems.Count > 0 ? $" Your systems: {Names(_systems)}." : string.Empty;
                var user = _connection.Parameter("UserName");
                Reply(message, $"Hello, {user}! {views}{systems} Say \"help\" to see what I can do.", null,
                    Attachment("application/herocard", ContextPrompts()));
            }
        }

        /// <summary>
        /// Context prompts from the client's views, then a system report and all commands.
        /// </summary>
        private JsonArray ContextPrompts()
        {
            var prompts = new JsonArray(_views.Take(3).Select(v => (JsonNode)CardAction("ImBack", "Show view " + v.Name)).ToArray());
            prompts.Add(CardAction("ImBack", "System report"));
            prompts.Add(CardAction("ShowHelp", "All commands"));
            return prompts;
        }

        private string SystemReport(string text)
        {
            if (_systems.Count == 0)
            {
                return "I don't know your systems yet.";
            }

            var named = _systems.FirstOrDefault(s => Mentions(text, s.Name));
            var views = $"The server you are on shows {_views.Count} view(s).";
            return named.Name != null
                ? $"\"{named.Name}\" is one of your {_systems.Count} system(s). {views}"
                : $"You have {_systems.Count} system(s): {Names(_systems)}. You are signed in as {_connection.Parameter("UserName")}. {views}";
        }

        /// <summary>
        /// SendMessageToUser with a Message built for the one it answers: the same user and locale.
        /// </summary>
        private void Reply(JsonObject to, string text, JsonObject? action = null, JsonObject? attachment = null, JsonArray? quickActions = null)
        {
            var reply = new JsonObject
            {
                ["Timestamp"] = DateTime.UtcNow.ToString("o"),
                ["User"] = to["User"]?.DeepClone(),
                ["Text"] = text,
                ["Attachments"] = attachment != null ? new JsonArray(attachment) : null,
                ["QuickActions"] = quickActions,
                ["Action"] = action,
                ["Locale"] = to["Locale"]?.DeepClone(),
            };
            _connection.InvokeClient("SendMessageToUser", reply);
        }
    }
}
