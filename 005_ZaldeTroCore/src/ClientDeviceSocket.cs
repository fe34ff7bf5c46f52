using System.Net.WebSockets;

using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>One WebSocket of <see cref="ClientWebSocket"/>, so the part of <see cref="DeviceClient"/> that follows a worker through its reconnects can be handed a socket it owns.</summary>
public sealed class ClientDeviceSocket : IDeviceSocket
{
    private readonly ClientWebSocket _socket = new();
    private readonly OneAtATime _sending = new();

    public Task ConnectAsync(Uri address, string token, CancellationToken ct)
    {
        _socket.Options.SetRequestHeader("Authorization", "Bearer " + token);
        return _socket.ConnectAsync(address, ct);
    }

    public Task SendAsync(string text, CancellationToken ct)
        => _sending.RunAsync(() => WebSocketText.SendAsync(_socket, text, ct), ct);

    public async Task CloseAsync(CancellationToken ct)
    {
        if (_socket.State is WebSocketState.Open)
        {
            await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", ct);
        }
    }

    public Task<string?> ReceiveAsync(CancellationToken ct) =>
        WebSocketText.ReceiveAsync(_socket, int.MaxValue, ct);

    public void Dispose()
    {
        _socket.Dispose();
        _sending.Dispose();
    }
}

/// <summary>The real WebSocket the desktop host uses to reach a device.</summary>
public sealed class ClientDeviceSocketFactory : IDeviceSocketFactory
{
    public IDeviceSocket Create() => new ClientDeviceSocket();
}
