using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZaldeTro.Core;

/// <summary>A tiny web server on 127.0.0.1 that catches the browser coming back with
/// the login answer. It listens on a port the operating system picks, so it never
/// clashes with anything else, and it closes itself the moment an answer arrives.</summary>
public sealed class LoopbackCallback : IDisposable
{
    private const string CallbackPath = "/oauth-callback";

    // The HTTP web server.
    private readonly HttpListener _listener = new();
    // What the browser should receive once it has the answer - a still page telling
    // the person they can close it.
    private const string DonePage = "<!doctype html><meta charset=\"utf-8\"><title>Selmenex's Console</title>" +
        "<body style=\"font-family:Segoe UI,sans-serif;background:#1c2340;color:#fff;text-align:center;padding-top:20vh\">" +
        "<h2>You can close this window</h2><p>Return to Selmenex's Console to finish signing in.</p></body>";

    private LoopbackCallback(int port)
    {
        RedirectUri = $"http://127.0.0.1:{port}{CallbackPath}";
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
    }

    /// <summary>Where the browser is sent back to. Handed to the server when asking
    /// for the login page.</summary>
    public string RedirectUri { get; }

    /// <summary>Picks a free port, starts listening, and gives it back.</summary>
    public static LoopbackCallback Start()
    {
        // Ask the operating system for a free port, then free it, so listening on
        // that port straight away is safe.
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();

        LoopbackCallback callback = new(port);
        callback._listener.Start();
        return callback;
    }

    /// <summary>Waits for the one callback to arrive, then gives back the address the
    /// browser was sent to. Other requests - the browser also asks for its little icon
    /// - are answered and ignored. Gives back nothing if the person cancels, closes the
    /// window, or the time runs out.</summary>
    public async Task<Uri?> WaitAsync(TimeSpan timeout, CancellationToken ct)
    {
        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(ct);
        linked.CancelAfter(timeout);
        // Stopping the listener wakes a request that is still waiting for an answer.
        using CancellationTokenRegistration registration = linked.Token.Register(_listener.Close);

        try
        {
            Uri? returned = null;
            while (returned is null)
            {
                HttpListenerContext context = await _listener.GetContextAsync();
                returned = context.Request.Url;
                bool isCallback = returned?.AbsolutePath == CallbackPath;
                await RespondAsync(context.Response, isCallback);
                if (!isCallback)
                {
                    returned = null; // not the callback - keep waiting
                }
            }
            return returned;
        }
        catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or InvalidOperationException)
        {
            return null; // cancelled, closed, or the time ran out
        }
    }

    private static async Task RespondAsync(HttpListenerResponse response, bool isCallback)
    {
        byte[] body = Encoding.UTF8.GetBytes(isCallback ? DonePage : string.Empty);
        response.StatusCode = isCallback ? 200 : 404;
        response.ContentType = "text/html; charset=utf-8";
        response.ContentLength64 = body.Length;
        await response.OutputStream.WriteAsync(body);
        response.Close();
    }

    public void Dispose() => _listener.Close();
}
