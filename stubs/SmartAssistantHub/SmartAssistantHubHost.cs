// Stand-in for the smart assistant's web service that hosts the SignalR 2 hub "ClientHub": an HTTPS
// server on 127.0.0.1 with a self-signed certificate made at start. The client always puts "https://"
// in front of EnvironmentParameters.WebServicesAddresses.SmartAssistantAddress, so a run sets that to
// Address and makes the client's process trust the certificate from its start: SSL_CERT_FILE naming
// the PEM file, or SSL_CERT_DIR listing a folder that holds it (/etc/ssl/certs:FOLDER keeps the system's).
// .NET on Linux reads both variables natively, so setting them from inside a running process does nothing.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace SmartAssistantHub
{
    /// <summary>
    /// Runs the stand-in hub in the calling process. Start(0) takes a free loopback port.
    /// </summary>
    public sealed class SmartAssistantHubHost : IAsyncDisposable, IDisposable
    {
        /// <summary>
        /// One certificate per process, written once: .NET on Linux reads the file SSL_CERT_FILE names
        /// when it first builds a chain, so every hub a process starts must show the same certificate.
        /// </summary>
        private static readonly Lazy<(X509Certificate2 Certificate, string PemPath)> ProcessCertificate =
            new Lazy<(X509Certificate2, string)>(CreateCertificate);

        private const string SubjectName = "CN=SmartAssistantHub stand-in";

        private readonly WebApplication _app;

        private SmartAssistantHubHost(WebApplication app, int port, SignalRTransport transport, string pemPath)
        {
            _app = app;
            Port = port;
            Transport = transport;
            CertificatePemPath = pemPath;
        }

        /// <summary>
        /// Host and port without a scheme, the form SmartAssistantAddress takes.
        /// </summary>
        public string Address => "127.0.0.1:" + Port;

        public string Url => "https://" + Address;

        public int Port { get; }

        /// <summary>
        /// The hub's certificate as PEM, for SSL_CERT_FILE (or in a folder SSL_CERT_DIR lists).
        /// </summary>
        public string CertificatePemPath { get; }

        /// <summary>
        /// Every hub method the clients called, in order, for a test to look at.
        /// </summary>
        public IReadOnlyList<HubCall> Calls => Transport.Calls;

        internal SignalRTransport Transport { get; }

        /// <summary>
        /// Writes the certificate's PEM without starting a hub: to pemPath if given, else to a file of
        /// this process under the temp folder. Returns the file.
        /// </summary>
        public static string WriteCertificatePem(string? pemPath = null)
        {
            if (pemPath == null)
            {
                return ProcessCertificate.Value.PemPath;
            }

            // Never over another file: SSL_CERT_FILE may well name the system's CA bundle.
            if (File.Exists(pemPath) && new FileInfo(pemPath).Length > 0 && !IsHubCertificateFile(pemPath))
            {
                throw new InvalidOperationException($"{pemPath} holds something other than a stand-in hub certificate; it is left alone.");
            }

            pemPath = Path.GetFullPath(pemPath);
            Directory.CreateDirectory(Path.GetDirectoryName(pemPath)!);
            File.WriteAllText(pemPath, ProcessCertificate.Value.Certificate.ExportCertificatePem() + "\n");
            return pemPath;
        }

        /// <summary>
        /// Starts a hub on 127.0.0.1:port (0 for a free port). pemPath, if given, is where the
        /// certificate's PEM is written, e.g. the file this process's SSL_CERT_FILE names.
        /// channelsPath, if given, is the channels.json of the data folder the video server stand-in
        /// serves: the cameras the hub shows when a text names one.
        /// </summary>
        public static SmartAssistantHubHost Start(int port, string? pemPath = null, string? channelsPath = null) =>
            StartAsync(port, pemPath, channelsPath).GetAwaiter().GetResult();

        public static async Task<SmartAssistantHubHost> StartAsync(int port, string? pemPath = null, string? channelsPath = null)
        {
            var cameras = channelsPath != null ? ReadCameras(channelsPath) : new List<(Guid, string)>();
            var certificate = ProcessCertificate.Value.Certificate;
            pemPath = WriteCertificatePem(pemPath);
            var builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore().ConfigureKestrel(kestrel =>
                kestrel.Listen(IPAddress.Loopback, port, listen => listen.UseHttps(certificate)));

            var app = builder.Build();
            var transport = new SignalRTransport(cameras);
            app.Run(transport.HandleAsync);
            await app.StartAsync();

            var bound = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            return new SmartAssistantHubHost(app, new Uri(bound).Port, transport, pemPath);
        }

        public async ValueTask DisposeAsync()
        {
            Transport.CloseAll();
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

        /// <summary>
        /// The Id and Name of each channel in a channels file: [{"Id":guid,"Name":text,...}].
        /// </summary>
        private static List<(Guid, string)> ReadCameras(string channelsPath) =>
            JsonNode.Parse(File.ReadAllText(channelsPath))!.AsArray()
                .Select(c => (Guid.Parse((string)c!["Id"]!), (string?)c["Name"] ?? string.Empty))
                .ToList();

        /// <summary>
        /// Whether the file holds just one certificate, a stand-in hub's from this or an earlier run.
        /// </summary>
        private static bool IsHubCertificateFile(string path)
        {
            try
            {
                var certificates = new X509Certificate2Collection();
                certificates.ImportFromPemFile(path);
                return certificates.Count == 1 && certificates[0].Subject.StartsWith(SubjectName, StringComparison.Ordinal);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        /// <summary>
        /// A self-signed server certificate for 127.0.0.1 and localhost, valid from a day ago for a
        /// year, its public part written as PEM to a file of this process under the temp folder.
        /// Its subject is its own: OpenSSL takes the first trusted certificate of the same subject as
        /// the issuer, so another process's hub certificate in the same folder would make it untrusted.
        /// </summary>
        private static (X509Certificate2, string) CreateCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"{SubjectName} {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256,
                RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));

            var folder = Path.Combine(Path.GetTempPath(), "SmartAssistantHub");
            Directory.CreateDirectory(folder);
            var pemPath = Path.Combine(folder, $"hub-{Environment.ProcessId}.pem");
            File.WriteAllText(pemPath, certificate.ExportCertificatePem() + "\n");
            AppDomain.CurrentDomain.ProcessExit += (_, _) => File.Delete(pemPath);
            return (certificate, pemPath);
        }
    }
}
