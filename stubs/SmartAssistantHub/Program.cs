// Stand-in for the smart assistant's hub server, run on its own:
// `SmartAssistantHub PORT [PEM-FILE] [--channels FILE]`, FILE being the channels.json of the data folder
// the video server stand-in serves, whose cameras it then shows by name. It serves
// https://127.0.0.1:PORT/signalr until Ctrl+C, SIGTERM or (at a terminal) end of input, and prints the
// address a run gives EnvironmentParameters.WebServicesAddresses.SmartAssistantAddress and
// the certificate file the client's process points SSL_CERT_FILE at (PEM-FILE when given).
using System.Runtime.InteropServices;
using SmartAssistantHub;

var arguments = args.ToList();
var channels = arguments.IndexOf("--channels");
string? channelsPath = null;
if (channels >= 0 && channels + 1 < arguments.Count)
{
    channelsPath = arguments[channels + 1];
    arguments.RemoveRange(channels, 2);
}

// A --channels left in the list had no FILE after it.
if (arguments.Count < 1 || arguments.Contains("--channels") || !int.TryParse(arguments[0], out var port) || port < 0 || port > 65535)
{
    Console.Error.WriteLine("usage: SmartAssistantHub PORT [PEM-FILE] [--channels FILE]   (PORT 0 takes a free port)");
    return 2;
}

await using var host = await SmartAssistantHubHost.StartAsync(port, arguments.Count > 1 ? arguments[1] : null, channelsPath);

Console.WriteLine($"SmartAssistantAddress={host.Address}");
Console.WriteLine($"SSL_CERT_FILE={host.CertificatePemPath}");
Console.Out.Flush();

var stop = new TaskCompletionSource();
using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, Stop);
using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, Stop);
if (!Console.IsInputRedirected)
{
    _ = Task.Run(() =>
    {
        while (Console.In.ReadLine() != null)
        {
        }

        stop.TrySetResult();
    });
}

await stop.Task;
return 0;

void Stop(PosixSignalContext signal)
{
    signal.Cancel = true;
    stop.TrySetResult();
}
