namespace ZaldeTro.Core;

/// <summary>Reads and writes settings.json. A missing file means defaults.</summary>
public sealed class SettingsStore(AppDataPaths paths, AtomicJsonStore json)
{
    public async Task<AppSettings> LoadAsync(CancellationToken ct) =>
        await json.ReadAsync<AppSettings>(paths.SettingsFile, ct) ?? AppSettings.Default;

    public Task SaveAsync(AppSettings settings, CancellationToken ct) =>
        json.WriteAsync(paths.SettingsFile, settings, ct);

    /// <summary>Changes settings while the file lock is held, so a check that ran in between on another thread cannot be overwritten by a stale save.</summary>
    public Task UpdateAsync(Func<AppSettings, AppSettings> change, CancellationToken ct) =>
        json.UpdateAsync(paths.SettingsFile, AppSettings.Default, change, ct);
}
