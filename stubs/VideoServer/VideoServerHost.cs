// Stand-in for a video-surveillance server as a mobile client reaches it (plain HTTP, and HTTPS as
// a cloud account's servers are reached) and for the cloud service that tells a cloud account's
// server login and addresses (HTTPS only), and for the push service that registers a device's token
// and the servers it takes pushes from (/api/mobileinfo), on 127.0.0.1, serving from a data folder.
// Started by Program or in-process by the tests.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VideoServer
{
    /// <summary>
    /// A device's push subscription as the client's /mobilepush request gives it.
    /// </summary>
    public sealed record PushSubscription(string Login, string Token, string DeviceName, string Os);

    /// <summary>
    /// A device as the push service last had it registered: its token and the servers (with the
    /// user) whose pushes it takes.
    /// </summary>
    public sealed record DeviceRegistration(string Token, IReadOnlyList<(string ServerId, string UserName)> Servers);

    public sealed class VideoServerHost : IAsyncDisposable
    {
        private static readonly string[] ArchiveTimeFormats = { "dd.MM.yyyy H:mm:ss.fff", "dd.MM.yyyy H:mm:ss" };

        /// <summary>
        /// One certificate for every server a process starts, so that a client in the process can
        /// trust it once (.NET reads its trusted certificates at the first check).
        /// </summary>
        private static readonly Lazy<X509Certificate2> ProcessCertificate = new Lazy<X509Certificate2>(CreateCertificate);

        private readonly ServerData _data;
        private readonly TextWriter _log;
        private readonly ConcurrentDictionary<Guid, PtzCamera> _ptz = new ConcurrentDictionary<Guid, PtzCamera>();
        private readonly ConcurrentDictionary<string, PushSubscription> _push = new ConcurrentDictionary<string, PushSubscription>();
        private readonly ConcurrentDictionary<string, DeviceRegistration> _devices = new ConcurrentDictionary<string, DeviceRegistration>();
        private readonly ConcurrentQueue<ScenarioRun> _scenarioRuns = new ConcurrentQueue<ScenarioRun>();
        private readonly ConcurrentQueue<byte[]> _soundSent = new ConcurrentQueue<byte[]>();
        private WebApplication _app;
        private bool _removeCertificateFile;

        private VideoServerHost(ServerData data, TextWriter log)
        {
            _data = data;
            _log = log;
        }

        /// <summary>
        /// The data shipped with the program (data/ of the project, copied next to it).
        /// </summary>
        public static string DefaultDataFolder => Path.Combine(AppContext.BaseDirectory, "VideoServerData");

        /// <summary>
        /// http://127.0.0.1:port, the address of the video server.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// https://127.0.0.1:port: the same video server, and the cloud service at /api/v1/connection.
        /// </summary>
        public string HttpsUrl { get; private set; }

        /// <summary>
        /// The PTZ head's position on the channel as a command would answer it, or null before
        /// the first command to it; for tests to read.
        /// </summary>
        public string PtzStateOf(Guid channelId)
        {
            return _ptz.TryGetValue(channelId, out var camera) ? camera.StateAt(DateTime.UtcNow) : null;
        }

        /// <summary>
        /// PEM of the self-signed certificate made at start for 127.0.0.1 and localhost, for a
        /// client run to trust through SSL_CERT_FILE; a file of the temporary folder, removed at
        /// the end, unless one is given.
        /// </summary>
        public string CertificateFile { get; private set; }

        /// <summary>
        /// HTTPS addresses of other stand-ins by the names cloud.json gives them, for a cloud
        /// account whose servers run beside this one (data/second-site is one).
        /// </summary>
        public IDictionary<string, string> OtherServers { get; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Push subscriptions by device id.
        /// </summary>
        public IReadOnlyDictionary<string, PushSubscription> PushSubscriptions => _push;

        /// <summary>
        /// The push service's device registrations by device id.
        /// </summary>
        public IReadOnlyDictionary<string, DeviceRegistration> DeviceRegistrations => _devices;

        /// <summary>
        /// The user scenarios run so far, oldest first.
        /// </summary>
        public IReadOnlyCollection<ScenarioRun> ScenarioRuns => _scenarioRuns;

        /// <summary>
        /// The G.711 sound parts sent in the streams so far, oldest first.
        /// </summary>
        public IReadOnlyCollection<byte[]> SoundSent => _soundSent;

        /// <summary>
        /// Starts listening on 127.0.0.1; a port of 0 takes a free one. Each request is written to
        /// log when one is given.
        /// </summary>
        public static VideoServerHost Start(string dataFolder = null, int port = 0, int httpsPort = 0, string certificateFile = null, TextWriter log = null)
        {
            var host = new VideoServerHost(ServerData.Load(dataFolder ?? DefaultDataFolder), log);
            var certificate = ProcessCertificate.Value;
            // Written before the server starts: a client in this process reads its trusted
            // certificates once, at the first certificate check (the HTTPS listener makes one).
            host.CertificateFile = certificateFile
                ?? Path.Combine(Path.GetTempPath(), "VideoServer", $"cert-{certificate.Thumbprint}.pem");
            host._removeCertificateFile = certificateFile == null;
            WriteCertificate(host.CertificateFile, certificate);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, port);
                kestrel.Listen(IPAddress.Loopback, httpsPort, listen => listen.UseHttps(certificate));
            });
            host._app = builder.Build();
            host._app.Run(host.HandleAsync);
            host._app.StartAsync().GetAwaiter().GetResult();

            var addresses = host._app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            host.Url = addresses.First(a => a.StartsWith("http:", StringComparison.Ordinal));
            host.HttpsUrl = addresses.First(a => a.StartsWith("https:", StringComparison.Ordinal));
            return host;
        }

        /// <summary>
        /// Writes the PEM of the certificate every server of this process shows, without starting
        /// one, e.g. into a folder that SSL_CERT_DIR lists.
        /// </summary>
        public static void WriteCertificatePem(string file)
        {
            WriteCertificate(file, ProcessCertificate.Value);
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
            if (_removeCertificateFile)
            {
                File.Delete(CertificateFile);
            }
        }

        private async Task HandleAsync(HttpContext context)
        {
            var request = context.Request;
            var path = request.Path.Value.TrimEnd('/').ToLowerInvariant();
            _log?.WriteLine($"{DateTime.Now:HH:mm:ss} {request.Scheme} {request.Path}{request.QueryString}");

            if (path == "/api/v1/connection" && request.IsHttps)
            {
                await CloudConnectionAsync(context);
                return;
            }
            if (path == "/api/mobileinfo" && HttpMethods.IsPost(request.Method))
            {
                await RegisterDeviceAsync(context);
                return;
            }
            if (_data.Server.BlockHttp && !request.IsHttps)
            {
                context.Response.Headers["Reason"] = "HttpDenied";
                context.Response.Headers["SslPort"] = new Uri(HttpsUrl).Port.ToString(CultureInfo.InvariantCulture);
                await MediaStreams.Answer(context, 403, "The server block HTTP connections");
                return;
            }

            Func<HttpContext, User, Task> answer = path switch
            {
                "/configex" => (c, u) => Xml(c, ConfigurationAnswers.Configuration(_data, u).ToString()),
                "/command" => Command,
                "/videodata" => (c, u) => MediaStreams.ServeAsync(c, _data, u, false, _app.Lifetime.ApplicationStopping, _soundSent.Enqueue),
                "/mobile" => (c, u) => MediaStreams.ServeAsync(c, _data, u, true, _app.Lifetime.ApplicationStopping, _soundSent.Enqueue),
                "/archivefragments" => ArchiveFragments,
                "/ptz" => Ptz,
                "/mobilepush" => MobilePush,
                "/connecttosmartassistant" => SmartAssistant,
                _ => null
            };
            if (answer == null)
            {
                await MediaStreams.Answer(context, 404, "Unknown request");
                return;
            }

            switch (Credentials.Check(request, _data, out var user))
            {
                case LoginResult.NoCredentials:
                    await MediaStreams.Answer(context, 200, "Authentication required");
                    return;
                case LoginResult.Wrong:
                    await MediaStreams.Answer(context, 401, "Incorrect login and/or password");
                    return;
                case LoginResult.Blocked:
                    await MediaStreams.Answer(context, 403, "User blocked");
                    return;
            }
            await answer(context, user);
        }

        /// <summary>
        /// type=getprofiles (withgrids, responsetype=json): the server views, when the server
        /// offers them.
        /// </summary>
        private Task Command(HttpContext context, User user)
        {
            if (context.Request.Query["type"] == "runuserscenario")
            {
                return RunUserScenario(context, user);
            }
            if (context.Request.Query["type"] != "getprofiles" || !_data.Server.Capabilities.Profiles)
            {
                return MediaStreams.Answer(context, 400, "Unknown request");
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(ConfigurationAnswers.Profiles(_data, user));
        }

        /// <summary>
        /// One of the channel's user scenarios (scenarioid, channelid), for a user whose group may
        /// run them and watch the channel: recorded, and answered "true".
        /// </summary>
        private Task RunUserScenario(HttpContext context, User user)
        {
            var query = context.Request.Query;
            if (!Guid.TryParse(query["channelid"], out var channelId) || _data.FindChannel(channelId) is not Channel channel
                || !Guid.TryParse(query["scenarioid"], out var scenarioId) || !channel.UserScenarios.Any(s => s.Id == scenarioId))
            {
                return MediaStreams.Answer(context, 404, "Unknown scenario");
            }
            var group = _data.GroupOf(user);
            if (channel.IsDisabled || !group.CanRunUserScenarios || !group.MayWatch(channel))
            {
                return MediaStreams.Answer(context, 403, "Access denied");
            }
            _scenarioRuns.Enqueue(new ScenarioRun(channelId, scenarioId, user.Login, DateTime.UtcNow));
            return MediaStreams.Answer(context, 200, "true");
        }

        /// <summary>
        /// channelid, fromtime and totime (dd.MM.yyyy H:mm:ss.fff, UTC).
        /// </summary>
        private Task ArchiveFragments(HttpContext context, User user)
        {
            var query = context.Request.Query;
            if (!Guid.TryParse(query["channelid"], out var id) || _data.FindChannel(id) is not Channel channel)
            {
                return MediaStreams.Answer(context, 404, "Unknown channel");
            }
            if (!channel.HasArchive || !_data.GroupOf(user).MayWatchArchive(channel))
            {
                return MediaStreams.Answer(context, 403, "Access denied");
            }
            if (!TryReadTime(query["fromtime"], out var from) || !TryReadTime(query["totime"], out var to))
            {
                return MediaStreams.Answer(context, 400, "Unknown request");
            }
            return Xml(context, ConfigurationAnswers.ArchiveFragments(channel, from, to, DateTime.UtcNow).ToString());
        }

        /// <summary>
        /// The PTZ head of the channel, for a user whose group may steer it.
        /// </summary>
        private async Task Ptz(HttpContext context, User user)
        {
            if (!Guid.TryParse(context.Request.Query["channelid"], out var id) || _data.FindChannel(id) is not Channel channel)
            {
                await MediaStreams.Answer(context, 404, "Unknown channel");
                return;
            }
            if (!channel.IsPtzOn || channel.Ptz == null || channel.IsDisabled || !_data.GroupOf(user).CanPTZ)
            {
                await MediaStreams.Answer(context, 403, "Access denied");
                return;
            }
            var (status, text) = _ptz.GetOrAdd(id, _ => new PtzCamera(channel.Ptz)).Execute(context.Request.Query, DateTime.UtcNow);
            if (status == 200)
            {
                await Xml(context, text);
                return;
            }
            await MediaStreams.Answer(context, status, text);
        }

        /// <summary>
        /// mode=SubscribeDevice|UnsubscribeDevice|IsDeviceSubscribed with the device's id and
        /// token: the answer holds "true" when done (subscribing needs the push right and push on
        /// the mobile server).
        /// </summary>
        private Task MobilePush(HttpContext context, User user)
        {
            var query = context.Request.Query;
            string device = query["id"];
            string token = query["token"];
            if (string.IsNullOrEmpty(device))
            {
                return MediaStreams.Answer(context, 400, "Unknown request");
            }
            switch (query["mode"].ToString())
            {
                case "SubscribeDevice" when !string.IsNullOrEmpty(token):
                    if (!_data.GroupOf(user).CanReceiveMobilePush || !_data.Server.MobileServer.IsMobilePushEnabled)
                    {
                        return MediaStreams.Answer(context, 200, "false");
                    }
                    _push[device] = new PushSubscription(user.Login, token, query["devicename"], query["os"]);
                    return MediaStreams.Answer(context, 200, "true");
                case "UnsubscribeDevice":
                    _push.TryRemove(device, out _);
                    return MediaStreams.Answer(context, 200, "true");
                case "IsDeviceSubscribed":
                    return MediaStreams.Answer(context, 200, _push.ContainsKey(device) ? "true" : "false");
                default:
                    return MediaStreams.Answer(context, 400, "Unknown request");
            }
        }

        /// <summary>
        /// The assistant keep-alive: known only to a server that offers the assistant.
        /// </summary>
        private Task SmartAssistant(HttpContext context, User user)
        {
            return _data.Server.Capabilities.SmartAssistant
                ? MediaStreams.Answer(context, 200, "true")
                : MediaStreams.Answer(context, 404, "Unknown request");
        }

        /// <summary>
        /// The push service: the device's JSON (DeviceId, Token, ServersWithEnabledPushNotifications)
        /// replaces what it registered before.
        /// </summary>
        private async Task RegisterDeviceAsync(HttpContext context)
        {
            var device = await JsonSerializer.DeserializeAsync<JsonElement>(context.Request.Body);
            if (!device.TryGetProperty("DeviceId", out var id) || string.IsNullOrEmpty(id.GetString()))
            {
                await MediaStreams.Answer(context, 400, "Unknown device");
                return;
            }
            var servers = device.GetProperty("ServersWithEnabledPushNotifications").EnumerateArray()
                .Select(s => (s.GetProperty("ServerId").GetString(), s.GetProperty("UserName").GetString()))
                .ToList();
            _devices[id.GetString()] = new DeviceRegistration(device.GetProperty("Token").GetString(), servers);
            await MediaStreams.Answer(context, 200, "OK");
        }

        /// <summary>
        /// The cloud account of the Basic authorization (e-mail and password as typed): the login
        /// its servers know and their addresses, as JSON.
        /// </summary>
        private Task CloudConnectionAsync(HttpContext context)
        {
            if (!Credentials.TryReadBasic(context.Request, out var email, out var password))
            {
                return MediaStreams.Answer(context, 401, "Authentication required");
            }
            var account = _data.CloudAccounts.FirstOrDefault(a =>
                string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase) && a.Password == password);
            if (account == null)
            {
                return MediaStreams.Answer(context, 401, "Incorrect login and/or password");
            }
            context.Response.ContentType = "application/json; charset=utf-8";
            return context.Response.WriteAsync(JsonSerializer.Serialize(new
            {
                serverLogin = account.ServerLogin,
                serversUrls = account.ServersUrls.Select(u => u == "self" ? HttpsUrl : OtherServers.TryGetValue(u, out var other) ? other : u)
            }));
        }

        private static Task Xml(HttpContext context, string xml)
        {
            context.Response.ContentType = "text/xml; charset=utf-8";
            return context.Response.WriteAsync(xml);
        }

        private static bool TryReadTime(string text, out DateTime time)
        {
            return DateTime.TryParseExact(text?.Trim(), ArchiveTimeFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);
        }

        /// <summary>
        /// Replaces only a file that holds nothing but an earlier certificate of this server, so
        /// that a path such as the machine's certificate bundle is never overwritten.
        /// </summary>
        private static void WriteCertificate(string file, X509Certificate2 certificate)
        {
            if (File.Exists(file))
            {
                var earlier = new X509Certificate2Collection();
                try
                {
                    earlier.ImportFromPem(File.ReadAllText(file));
                }
                catch (CryptographicException)
                {
                }
                if (earlier.Count != 1 || earlier[0].Subject != certificate.Subject)
                {
                    throw new IOException($"{file} holds other certificates; give the stand-in's certificate a file of its own");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            File.WriteAllText(file, certificate.ExportCertificatePem());
        }

        /// <summary>
        /// Leaves the process's signals alone (the default lifetime takes Ctrl+C and SIGTERM):
        /// whoever starts the server stops it.
        /// </summary>
        private sealed class QuietLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

            public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        /// <summary>
        /// Its subject is its own: OpenSSL takes the first trusted certificate of the same subject as
        /// the issuer, so another process's certificate in the same folder would make it untrusted.
        /// </summary>
        private static X509Certificate2 CreateCertificate()
        {
            using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
            var request = new CertificateRequest($"CN=VideoServer stand-in {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyCertSign, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        }
    }

    /// <summary>
    /// A user scenario run on a channel, by whom and when (UTC).
    /// </summary>
    public sealed record ScenarioRun(Guid ChannelId, Guid ScenarioId, string Login, DateTime Time);
}
