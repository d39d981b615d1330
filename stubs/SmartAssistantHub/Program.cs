// Stand-in for the smart assistant's hub server, run on its own: `SmartAssistantHub PORT [PEM-FILE]`.
// It serves https://127.0.0.1:PORT/signalr until Ctrl+C, SIGTERM or (at a terminal) end of input, and
// prints the address a run gives EnvironmentParameters.WebServicesAddresses.SmartAssistantAddress and
// the certificate file the client's process points SSL_CERT_FILE at (PEM-FILE when given).
using System.Runtime.InteropServices;
using SmartAssistantHub;

if (args.Length < 1 || !int.TryParse(args[0], out var port) || port < 0 || port > 65535)
{
    Console.Error.WriteLine("usage: SmartAssistantHub PORT [PEM-FILE]   (PORT 0 takes a free port)");
    return 2;
}

await using var host = await SmartAssistantHubHost.StartAsync(port, args.Length > 1 ? args[1] : null);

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
