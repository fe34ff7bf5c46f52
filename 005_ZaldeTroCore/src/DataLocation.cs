namespace ZaldeTro.Core;

// Where saves are kept, which is a folder the player chose in the settings, or the default folder when none is chosen.
//
// A chosen folder that cannot be reached falls back to the default for this use only and keeps the choice. The delay before trying the same place again keeps callers from waiting on a folder that is not coming back.
public sealed class DataLocation(AppDataPaths paths, SettingsStore settings, DeviceIdentity device, IClock clock)
{
    // How long to wait before deciding a chosen folder is not reachable.
    private static readonly TimeSpan ProbeLimit = TimeSpan.FromSeconds(3);

    // How soon until the same chosen folder is tried again, after it has failed.
    private static readonly TimeSpan RetryAfter = TimeSpan.FromSeconds(30);

    private DateTimeOffset? _failedAt;
    private string? _failedPath;

    // The layout for the chosen folder, falling back to the default layout for the same device when none is chosen or the chosen one is not reachable.
    public async Task<LocationState> StateAsync(CancellationToken ct)
    {
        var deviceId = await device.GetIdAsync(ct);
        var chosen = (await settings.LoadAsync(ct)).SavesLocation;
        var fallback = new LocationLayout(paths.DefaultSavesRoot, deviceId);
        if (string.IsNullOrWhiteSpace(chosen))
        {
            return new LocationState(null, fallback, fallback, true);
        }

        var reachable = await ReachableAsync(chosen, ct);
        return new LocationState(chosen, reachable ? new(chosen, deviceId) : fallback, fallback, reachable);
    }

    // Where saves go right now: the chosen folder when it is reachable, the default when it is not.
    public async Task<LocationLayout> ActiveAsync(CancellationToken ct) => (await StateAsync(ct)).Active;

    // Whether a folder can be opened, cached for a little while. A computer that is switched off can sit for a long time before the read fails, so the folder that was found not to be there is not asked about again until the retry delay has passed.
    public async Task<bool> ReachableAsync(string folder, CancellationToken ct)
    {
        if (_failedPath == folder && _failedAt is { } failedAt && clock.UtcNow - failedAt < RetryAfter)
        {
            return false;
        }

        var probe = Task.Run(() => Open(folder));
        var read = await Task.WhenAny(probe, Task.Delay(ProbeLimit, ct)) == probe && await probe;
        ct.ThrowIfCancellationRequested();
        _failedPath = read ? null : folder;
        _failedAt = read ? null : clock.UtcNow;
        return read;
    }

    private static bool Open(string folder)
    {
        try
        {
            Directory.CreateDirectory(folder);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or NotSupportedException or ArgumentException)
        {
            return false;
        }
    }
}
