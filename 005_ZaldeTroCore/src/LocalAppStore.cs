/*
 * Keeps the apps added by file path in one JSON file, read afresh on each call. Additions go
 * through UpdateAsync, whose callback receives the stored list and returns either the extended
 * list or null when nothing is new. Changed is raised after the update only when entries were
 * appended.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed class LocalAppStore(AppDataPaths paths, AtomicJsonStore json)
{
    public event Action? Changed;

    public async Task<IReadOnlyList<LocalApp>> ListAsync(CancellationToken ct)
        => await json.ReadAsync<List<LocalApp>>(paths.LocalAppsFile, ct) ?? [];

    // The cartridge the user launches from, over every app added by file path.
    public async Task<List<DeviceApp>> DeviceAppsAsync(CancellationToken ct)
    {
        // The cartridge entry always comes first, ahead of the stored apps.
        List<DeviceApp> apps = [new(DeviceProtocol.CartridgeAppId, DeviceHelloBuilder.CartridgeName)];
        apps.AddRange((await ListAsync(ct)).Select(a => new DeviceApp(a.Id, a.Name)));
        return apps;
    }

    public async Task<LocalApp?> FindAsync(string id, CancellationToken ct)
        => (await ListAsync(ct)).FirstOrDefault(a => a.Id == id);

    public async Task<int> AddAsync(IEnumerable<LocalApp> apps, CancellationToken ct)
    {
        var added = 0;
        // added is set inside the callback and read only after UpdateAsync has finished.
        await json.UpdateAsync<List<LocalApp>>(paths.LocalAppsFile, [], all =>
        {
            // Inputs whose Id is already stored are dropped, and of repeated Ids only the first
            // survives: stored {a} with input {a, b, b} adds one.
            var fresh = apps
                .Where(a => all.All(x => x.Id != a.Id))
                .DistinctBy(a => a.Id)
                .ToList();
            added = fresh.Count;
            return added > 0 ? [.. all, .. fresh] : null;
        }, ct);

        if (added > 0) Changed?.Invoke();
        return added;
    }

    // Adds the app an executable belongs to: the file is the thing the user owns; the store entry
    // that launches it is derived. No-op for a file already added.
    public async Task<AddFileResult> AddFileAsync(string path, CancellationToken ct)
    {
        if (!Path.IsPathFullyQualified(path.Trim().Trim('"'))) return new(null, "invalid_path");

        var full = AppFiles.Normalize(path);
        if (!File.Exists(full)) return new(null, "file_not_found");

        LocalApp? app = null;
        var isNew = false;

        await json.UpdateAsync<List<LocalApp>>(paths.LocalAppsFile, [], all =>
        {
            // A match on the executable path, not the Id, returns the existing entry, so adding
            // the same file twice changes nothing.
            app = all.FirstOrDefault(a => AppFiles.Same(a.ExecutablePath, full))
                  ?? new(NewId(), UniqueName(all, AppFiles.NameOf(full)), full);

            // A newly built entry carries a fresh random Id, so it is never found in the list.
            isNew = !all.Contains(app);
            return isNew ? [.. all, app] : null;
        }, ct);

        if (isNew) Changed?.Invoke();
        return new(app, null);
    }

    /// <summary>
    /// The cartridge name is counted as taken, so no added app can be given it.
    /// </summary>
    private static string UniqueName(List<LocalApp> all, string name)
        => NameUniquifier.Next(name, "", all.Select(a => a.Name).Append(DeviceHelloBuilder.CartridgeName), NameNumbers);

    private static readonly NameFormat NameNumbers = new(n => $" ({n})", int.MaxValue, true);

    /// <summary>
    /// Keeps the first 16 hex digits of the GUID.
    /// </summary>
    public static string NewId() => "local_" + Guid.NewGuid().ToString("N")[..16];
}
