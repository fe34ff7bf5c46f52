/*
 * Runs the hub assembly from the test output's hub folder as a separate dotnet process on a free
 * loopback port. The constructor blocks until its ping endpoint answers, tests use Url, and
 * Dispose kills the process tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace ZaldeTro.Tests.Support;

/// <summary>The hub stand-in (stubs/hub) started on a free loopback port for one test, and stopped after it.</summary>
public sealed class HubStandIn : IDisposable
{
    private readonly Process _process;

    public HubStandIn()
    {
        // Port 0 makes the OS pick a free port; the listener stops so the hub can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = $"http://127.0.0.1:{port}";

        var dll = Path.Combine(AppContext.BaseDirectory, "hub", "ZaldeTro.Hub.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", [dll, "--urls", Url])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Path.GetDirectoryName(dll)!,
        })!;
        // Handlers that drop each line, with the asynchronous reads below, keep the redirected
        // pipes drained so the child never stalls on a full buffer.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        WaitUntilUp();
    }

    public string Url { get; }

    private void WaitUntilUp()
    {
        using var http = new HttpClient();
        // 200 tries with 100 ms sleeps give about 20 seconds.
        for (var i = 0; i < 200; i++)
        {
            try
            {
                if (http.GetAsync(Url + "/api/server/ping").Result.IsSuccessStatusCode) return;
            }
            catch (AggregateException) { }
            if (_process.HasExited) throw new InvalidOperationException("The hub stand-in did not start.");
            Thread.Sleep(100);
        }
        throw new TimeoutException("The hub stand-in did not answer.");
    }

    public void Dispose()
    {
        // Kill throws InvalidOperationException when the process has already exited, which is
        // ignored here.
        try { _process.Kill(entireProcessTree: true); } catch (InvalidOperationException) { }
        _process.Dispose();
    }
}
