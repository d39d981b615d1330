// Console start of the stand-in video server:
//   VideoServer PORT [--https-port N] [--data FOLDER] [--cert FILE]
// HTTP on 127.0.0.1:PORT, HTTPS on 127.0.0.1:N (PORT+1 unless given), data from FOLDER (the
// shipped data unless given), the certificate's PEM written to FILE (VideoServer/cert.pem under
// the temporary folder unless given). Runs until Ctrl+C.
using System.Runtime.InteropServices;
using VideoServer;

if (args.Length == 0 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: VideoServer PORT [--https-port N] [--data FOLDER] [--cert FILE]");
    return 2;
}
string Option(string name) => Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;
var httpsPort = Option("--https-port") is string https ? int.Parse(https) : port + 1;
var certificate = Option("--cert") ?? Path.Combine(Path.GetTempPath(), "VideoServer", "cert.pem");

await using var host = VideoServerHost.Start(Option("--data"), port, httpsPort, certificate, Console.Out);
Console.WriteLine($"Video server on {host.Url} and {host.HttpsUrl}; cloud service on {host.HttpsUrl}/api/v1/connection");
Console.WriteLine($"Certificate: {host.CertificateFile} (start the client with SSL_CERT_FILE={host.CertificateFile})");

var stop = new TaskCompletionSource();
void Stop(PosixSignalContext signal)
{
    signal.Cancel = true;
    stop.TrySetResult();
}
using (PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop))
using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop))
{
    await stop.Task;
}
return 0;
