using System.Net.Http.Json;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The device names this machine's clients send about themselves at sign-in.
/// </summary>
public static class DeviceName
{
    /// <summary>
    /// The device name under the program's own name. Clients on this machine use <see cref="For"/>.
    /// </summary>
    public static string Current => $"Carl's Console on {Environment.MachineName}";

    /// <summary>
    /// The device name a client on this machine sends at sign-in, naming which client it is.
    /// </summary>
    public static string For(AppChannel channel) => $"{channel.DisplayName} on {Environment.MachineName}";
}

/// <summary>
/// Keeps the device name of each saved sign-in in step with the client running on this machine.
/// </summary>
public sealed class DeviceNameRefresh
{
    private readonly AccountStore _accounts;
    private readonly AccountApi _api;
    private readonly AppChannel _channel;

    public DeviceNameRefresh(AccountStore accounts, AccountApi api, AppChannel channel)
    {
        _accounts = accounts;
        _api = api;
        _channel = channel;
    }

    /// <summary>Fires the rename without waiting on it.</summary>
    public void Start() => _ = RunAsync(CancellationToken.None);

    /// <summary>
    /// Renames this machine's sign-in on every saved account without a group whose device name is not the wanted one.
    /// </summary>
    public async Task RunAsync(CancellationToken ct)
    {
        try
        {
            var wanted = DeviceName.For(_channel);
            foreach (var account in await _accounts.ListAsync(ct))
                if (account.Group is null && account.DeviceName != wanted)
                    await RenameAsync(account, wanted, ct);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or HttpRequestException)
        {
            // Cosmetic: the session's name is only a label.
        }
    }

    private async Task RenameAsync(Account account, string name, CancellationToken ct)
    {
        if (!(await _api.PutAsync<bool>(account, "/api/sessions/current", new SessionRenameRequest(name), ct)).IsOk)
            return;   // signed out, moved or offline: the saved name stays as it was
        await _accounts.UpdateAsync(account with { DeviceName = name }, ct);
    }
}
