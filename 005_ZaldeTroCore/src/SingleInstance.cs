using System.IO.Pipes;
using System.Text.Json;

namespace ZaldeTro.Core;

/// <summary>
/// One process per channel per Windows user, so the exit hook never writes the same save as
/// another copy. A second launch hands its arguments to the first and closes.
/// </summary>
public sealed class SingleInstance(string name) : IDisposable
{
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);

    private Mutex? _mutex;

    public static string NameFor(string app, AppChannel channel) => app + channel.Name + "-" + Environment.UserName;

    /// <summary>Take ownership of this channel for this user, or find out it is already taken.</summary>
    public bool TryClaim()
    {
        var mutex = new Mutex(initiallyOwned: true, @"Local\" + name, out var claimed);
        if (claimed) _mutex = mutex;
        else mutex.Dispose();
        return claimed;
    }

    /// <summary>Returns true when an instance answered; the caller should then exit.</summary>
    public bool Forward(IReadOnlyList<string> args)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", name, PipeDirection.Out, PipeOptions.CurrentUserOnly);
            client.Connect(ConnectTimeout);
            JsonSerializer.Serialize(client, args);
            return true;
        }
        catch (Exception ex) when (ex is TimeoutException or IOException)
        {
            return false;
        }
    }

    public async Task ListenAsync(Func<string[], Task> onArguments, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            var args = await ReceiveAsync(ct);
            if (args is not null) await onArguments(args);
        }
    }

    public void Dispose() => _mutex?.Dispose();

    private async Task<string[]?> ReceiveAsync(CancellationToken ct)
    {
        try
        {
            await using var server = new NamedPipeServerStream(
                name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
            await server.WaitForConnectionAsync(ct);
            return await JsonSerializer.DeserializeAsync<string[]>(server, cancellationToken: ct);
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            return null;
        }
        catch (OperationCanceledException)
        {
            return null;
        }
    }
}
