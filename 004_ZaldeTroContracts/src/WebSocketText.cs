using System.Net.WebSockets;
using System.Text;

namespace ZaldeTro.Contracts;

/// <summary>
/// Sends and receives one text message per WebSocket frame, as JSON. A message larger than a
/// buffer can hold is still received in full — the buffer grows up to the most that is asked for —
/// and one bigger than that is refused rather than cut off. The message is decoded once, not once
/// a buffer, so a multi-byte character is never split across buffers and mangled.
/// </summary>
public static class WebSocketText
{
    const int FirstBuffer = 8 * 1024;

    public static Task SendAsync(WebSocket socket, string text, CancellationToken ct) =>
        socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, endOfMessage: true, ct);

    /// <summary>
    /// One whole message, or <c>null</c> if the peer closed the socket first. Throws if the message
    /// is larger than <paramref name="maxBytes"/>.
    /// </summary>
    public static async Task<string?> ReceiveAsync(WebSocket socket, int maxBytes, CancellationToken ct)
    {
        var buffer = new byte[Math.Min(FirstBuffer, maxBytes)];
        var length = 0;
        ValueWebSocketReceiveResult result;
        do
        {
            if (length == buffer.Length) Array.Resize(ref buffer, (int) Math.Min((long) buffer.Length * 2, maxBytes));
            result = await socket.ReceiveAsync(buffer.AsMemory(length), ct);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            length += result.Count;
            if (length >= maxBytes && !result.EndOfMessage)
                throw new FormatException("The frame is too large.");
        }
        while (!result.EndOfMessage);
        return Encoding.UTF8.GetString(buffer, 0, length);
    }
}
