namespace ZaldeTro.Core;

/// <summary>
/// A connection to the server's socket.
/// </summary>
public interface IDeviceSocket : IDisposable
{
    Task ConnectAsync(Uri address, string token, CancellationToken ct);

    Task SendAsync(string text, CancellationToken ct);

    Task CloseAsync(CancellationToken ct);

    /// <summary>The next text message, or null once the connection has ended.</summary>
    Task<string?> ReceiveAsync(CancellationToken ct);
}

public interface IDeviceSocketFactory
{
    IDeviceSocket Create();
}
