// Stand-in for the ASP.NET SignalR 2 server's transport, as Microsoft.AspNet.SignalR.Client 2.4 speaks it
// under /signalr: negotiate, connect and reconnect (Server-Sent Events), start, send, ping, abort.
// WebSockets are declined in negotiate (TryWebSockets=false) and long polling is refused as an unknown
// transport, so the client settles on Server-Sent Events.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace SmartAssistantHub
{
    /// <summary>
    /// One hub method call a client made: its connection, the UserName it connected with, the method and
    /// its arguments as JSON.
    /// </summary>
    public sealed record HubCall(string ConnectionId, string UserName, string Method, string Arguments);

    /// <summary>
    /// The endpoints, the connections by token and the record of hub calls.
    /// </summary>
    internal sealed class SignalRTransport
    {
        internal const string HubName = "ClientHub";

        /// <summary>
        /// The server sends "{}" this often on an idle stream; the client waits KeepAliveTimeout for one.
        /// </summary>
        private static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Connection parameters the hub needs to know who is asking; a request without them is refused.
        /// </summary>
        private static readonly string[] RequiredParameters = { "UserId", "UserName", "PasswordHash" };

        private readonly ConcurrentDictionary<string, ClientConnection> _connections = new ConcurrentDictionary<string, ClientConnection>();
        private readonly List<HubCall> _calls = new List<HubCall>();
        private readonly IReadOnlyList<(Guid Id, string Name)> _cameras;

        /// <summary>
        /// cameras: those the hubs know by name, from the channels file the host was given.
        /// </summary>
        public SignalRTransport(IReadOnlyList<(Guid Id, string Name)> cameras)
        {
            _cameras = cameras;
        }

        public IReadOnlyList<HubCall> Calls
        {
            get
            {
                lock (_calls)
                {
                    return _calls.ToArray();
                }
            }
        }

        public async Task HandleAsync(HttpContext context)
        {
            var path = context.Request.Path.Value ?? string.Empty;
            if (!path.StartsWith("/signalr/", StringComparison.OrdinalIgnoreCase))
            {
                await FailAsync(context, StatusCodes.Status404NotFound, "Not found.");
                return;
            }

            switch (path.Substring("/signalr/".Length).TrimEnd('/').ToLowerInvariant())
            {
                case "negotiate":
                    await NegotiateAsync(context);
                    break;
                case "ping":
                    await WriteJsonAsync(context, new JsonObject { ["Response"] = "pong" });
                    break;
                case "connect":
                    await StreamAsync(context, reconnecting: false);
                    break;
                case "reconnect":
                    await StreamAsync(context, reconnecting: true);
                    break;
                case "start":
                    if (FindConnection(context) != null)
                    {
                        await WriteJsonAsync(context, new JsonObject { ["Response"] = "started" });
                    }
                    else
                    {
                        await FailAsync(context, StatusCodes.Status403Forbidden, "Unrecognized connection token.");
                    }

                    break;
                case "send":
                    await SendAsync(context);
                    break;
                case "abort":
                    if (FindConnection(context) is ClientConnection aborted && _connections.TryRemove(aborted.Token, out _))
                    {
                        aborted.Close();
                    }

                    break;
                case "poll":
                    await FailAsync(context, StatusCodes.Status400BadRequest, "Protocol error: Unknown transport.");
                    break;
                default:
                    await FailAsync(context, StatusCodes.Status404NotFound, "Not found.");
                    break;
            }
        }

        public void CloseAll()
        {
            foreach (var connection in _connections.Values)
            {
                connection.Close();
            }

            _connections.Clear();
        }

        private static async Task FailAsync(HttpContext context, int status, string text)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/plain";
            await context.Response.WriteAsync(text);
        }

        private static Task WriteJsonAsync(HttpContext context, JsonNode json)
        {
            context.Response.ContentType = "application/json; charset=UTF-8";
            return context.Response.WriteAsync(json.ToJsonString());
        }

        /// <summary>
        /// The hubs the client names in connectionData, e.g. [{"Name":"clienthub"}]; only ClientHub is
        /// served.
        /// </summary>
        private static string? CheckConnectionData(HttpContext context)
        {
            var data = (string?)context.Request.Query["connectionData"];
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            try
            {
                foreach (var hub in JsonNode.Parse(data)?.AsArray() ?? new JsonArray())
                {
                    var name = (string?)hub?["Name"] ?? (string?)hub?["name"];
                    if (!string.Equals(name, HubName, StringComparison.OrdinalIgnoreCase))
                    {
                        return $"'{name}' Hub could not be resolved.";
                    }
                }
            }
            catch (Exception e) when (e is System.Text.Json.JsonException || e is InvalidOperationException)
            {
                return "Protocol error: connectionData is not a hub list.";
            }

            return null;
        }

        /// <summary>
        /// Protocol version to answer: the client's own, if this server knows it (1.2 to 2.1), else 2.1.
        /// </summary>
        private static string ProtocolVersion(HttpContext context)
        {
            return Version.TryParse(context.Request.Query["clientProtocol"], out var asked)
                   && asked >= new Version(1, 2) && asked <= new Version(2, 1)
                ? asked.ToString(2)
                : "2.1";
        }

        private ClientConnection? FindConnection(HttpContext context)
        {
            var token = (string?)context.Request.Query["connectionToken"];
            return token != null && _connections.TryGetValue(token, out var connection) ? connection : null;
        }

        private async Task NegotiateAsync(HttpContext context)
        {
            var query = context.Request.Query;
            var missing = RequiredParameters.Where(p => string.IsNullOrEmpty(query[p])).ToList();
            if (missing.Count > 0)
            {
                await FailAsync(context, StatusCodes.Status401Unauthorized, "Missing connection parameters: " + string.Join(", ", missing));
                return;
            }

            if (CheckConnectionData(context) is string hubError)
            {
                await FailAsync(context, StatusCodes.Status400BadRequest, hubError);
                return;
            }

            // The custom parameters the client put on the URL are kept with the connection for the hub.
            var parameters = query.Where(p => p.Key is not ("clientProtocol" or "connectionData" or "_"))
                .ToDictionary(p => p.Key, p => (string?)p.Value ?? string.Empty, StringComparer.OrdinalIgnoreCase);
            var connection = new ClientConnection(Guid.NewGuid().ToString(), Guid.NewGuid().ToString("N"), parameters, RecordCall, _cameras);
            _connections[connection.Token] = connection;

            await WriteJsonAsync(context, new JsonObject
            {
                ["Url"] = "/signalr",
                ["ConnectionToken"] = connection.Token,
                ["ConnectionId"] = connection.Id,
                ["KeepAliveTimeout"] = 20.0,
                ["DisconnectTimeout"] = 30.0,
                ["ConnectionTimeout"] = 110.0,
                ["TryWebSockets"] = false,
                ["ProtocolVersion"] = ProtocolVersion(context),
                ["TransportConnectTimeout"] = 5.0,
                ["LongPollDelay"] = 0.0,
            });
        }

        /// <summary>
        /// The Server-Sent Events stream: "initialized", then on a first connect the init message
        /// {"S":1} that makes the client call start, then the server's hub calls as they come, each
        /// batch with its cursor in "C", and "{}" as keep-alive. A reconnect passes the last cursor it
        /// saw as messageId and gets what came after it.
        /// </summary>
        private async Task StreamAsync(HttpContext context, bool reconnecting)
        {
            var transport = (string?)context.Request.Query["transport"];
            if (!string.Equals(transport, "serverSentEvents", StringComparison.Ordinal))
            {
                await FailAsync(context, StatusCodes.Status400BadRequest, "Protocol error: Unknown transport.");
                return;
            }

            var connection = FindConnection(context);
            if (connection == null)
            {
                await FailAsync(context, StatusCodes.Status403Forbidden, "Unrecognized connection token.");
                return;
            }

            if (CheckConnectionData(context) is string hubError)
            {
                await FailAsync(context, StatusCodes.Status400BadRequest, hubError);
                return;
            }

            long.TryParse(context.Request.Query["messageId"], NumberStyles.None, CultureInfo.InvariantCulture, out var cursor);
            using var stream = connection.OpenStream(context.RequestAborted);
            var response = context.Response;
            response.ContentType = "text/event-stream";
            response.Headers.CacheControl = "no-cache";
            try
            {
                await response.WriteAsync("data: initialized\n\n", stream.Token);
                if (!reconnecting)
                {
                    var init = new JsonObject { ["C"] = cursor.ToString(CultureInfo.InvariantCulture), ["S"] = 1, ["M"] = new JsonArray() };
                    await response.WriteAsync("data: " + init.ToJsonString() + "\n\n", stream.Token);
                }

                await response.Body.FlushAsync(stream.Token);
                while (!stream.Token.IsCancellationRequested)
                {
                    var (messages, last, arrival) = connection.MessagesAfter(cursor);
                    if (messages.Count > 0)
                    {
                        var batch = new JsonObject { ["C"] = last.ToString(CultureInfo.InvariantCulture), ["M"] = new JsonArray(messages.Select(m => JsonNode.Parse(m)).ToArray()) };
                        await response.WriteAsync("data: " + batch.ToJsonString() + "\n\n", stream.Token);
                        cursor = last;
                    }
                    else if (await Task.WhenAny(arrival, Task.Delay(KeepAliveInterval, stream.Token)) != arrival)
                    {
                        await response.WriteAsync("data: {}\n\n", stream.Token);
                    }

                    await response.Body.FlushAsync(stream.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // The client went away, aborted, or a newer stream of the same connection took over.
            }
        }

        /// <summary>
        /// A hub call, posted as the form field data={"H":hub,"M":method,"A":[args],"I":id}; the answer
        /// {"I":id} with "R" for a result or "E" for an error goes back in the response.
        /// </summary>
        private async Task SendAsync(HttpContext context)
        {
            var connection = FindConnection(context);
            if (connection == null)
            {
                await FailAsync(context, StatusCodes.Status403Forbidden, "Unrecognized connection token.");
                return;
            }

            // The client posts the form without a Content-Type, so the body is read as one whatever it says.
            using var reader = new StreamReader(context.Request.Body);
            var form = QueryHelpers.ParseQuery(await reader.ReadToEndAsync());
            JsonObject invocation;
            try
            {
                invocation = JsonNode.Parse(form.TryGetValue("data", out var data) ? data.ToString() : string.Empty)!.AsObject();
            }
            catch (Exception e) when (e is System.Text.Json.JsonException || e is InvalidOperationException || e is NullReferenceException)
            {
                await FailAsync(context, StatusCodes.Status400BadRequest, "Protocol error: data is not a hub invocation.");
                return;
            }

            var answer = new JsonObject { ["I"] = invocation["I"]?.ToString() ?? "0" };
            var hub = (string?)invocation["H"];
            if (!string.Equals(hub, HubName, StringComparison.OrdinalIgnoreCase))
            {
                answer["E"] = $"'{hub}' Hub could not be resolved.";
            }
            else
            {
                var method = (string?)invocation["M"] ?? string.Empty;
                var arguments = invocation["A"] as JsonArray ?? new JsonArray();
                try
                {
                    var result = connection.Hub.Invoke(method, arguments);
                    if (result != null)
                    {
                        answer["R"] = result;
                    }
                }
                catch (HubMethodException e)
                {
                    answer["E"] = e.Message;
                }
            }

            await WriteJsonAsync(context, answer);
        }

        private void RecordCall(HubCall call)
        {
            lock (_calls)
            {
                _calls.Add(call);
            }
        }
    }

    /// <summary>
    /// One client connection: its parameters, its hub, and the server-to-client messages it has been
    /// sent, numbered, so a reconnecting stream can pick up after the last one its client saw.
    /// </summary>
    internal sealed class ClientConnection
    {
        /// <summary>
        /// How many sent messages are kept for a reconnect.
        /// </summary>
        private const int KeptMessages = 500;

        private readonly object _gate = new object();
        private readonly List<(long Id, string Json)> _sent = new List<(long, string)>();
        private long _lastId;
        private TaskCompletionSource _arrival = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        private CancellationTokenSource? _stream;
        private bool _closed;

        public ClientConnection(string id, string token, IReadOnlyDictionary<string, string> parameters, Action<HubCall> recordCall,
            IReadOnlyList<(Guid Id, string Name)> cameras)
        {
            Id = id;
            Token = token;
            Parameters = parameters;
            Hub = new ClientHub(this, recordCall, cameras);
        }

        public string Id { get; }

        public string Token { get; }

        /// <summary>
        /// The query parameters the client connected with (UserId, UserName, PasswordHash, SystemToken,
        /// ServerId, BrandName, UserType, ...), by name, case-insensitively.
        /// </summary>
        public IReadOnlyDictionary<string, string> Parameters { get; }

        public ClientHub Hub { get; }

        public string Parameter(string name) => Parameters.TryGetValue(name, out var value) ? value : string.Empty;

        /// <summary>
        /// Calls a client method: {"H":"ClientHub","M":method,"A":[args]} goes out on the stream.
        /// </summary>
        public void InvokeClient(string method, params JsonNode?[] arguments)
        {
            var json = new JsonObject { ["H"] = SignalRTransport.HubName, ["M"] = method, ["A"] = new JsonArray(arguments) }.ToJsonString();
            TaskCompletionSource arrival;
            lock (_gate)
            {
                _sent.Add((++_lastId, json));
                if (_sent.Count > KeptMessages)
                {
                    _sent.RemoveAt(0);
                }

                arrival = _arrival;
                _arrival = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            arrival.TrySetResult();
        }

        /// <summary>
        /// The messages after the cursor, the newest id, and a task that completes when another arrives.
        /// </summary>
        public (List<string> Messages, long Last, Task Arrival) MessagesAfter(long cursor)
        {
            lock (_gate)
            {
                return (_sent.Where(m => m.Id > cursor).Select(m => m.Json).ToList(), _lastId, _arrival.Task);
            }
        }

        /// <summary>
        /// A new stream ends the one before it: a connection has one stream at a time.
        /// </summary>
        public CancellationTokenSource OpenStream(CancellationToken requestAborted)
        {
            var stream = CancellationTokenSource.CreateLinkedTokenSource(requestAborted);
            lock (_gate)
            {
                CancelStream();
                _stream = stream;
                if (_closed)
                {
                    CancelStream();
                }
            }

            return stream;
        }

        public void Close()
        {
            lock (_gate)
            {
                _closed = true;
                CancelStream();
            }
        }

        private void CancelStream()
        {
            try
            {
                _stream?.Cancel();
            }
            catch (ObjectDisposedException)
            {
                // That stream has already ended.
            }
        }
    }
}
