using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Where this PC last saw each playthrough. One file per profile.
/// </summary>
public sealed class SyncStateStore(AppDataPaths paths, AtomicJsonStore json)
{
    public async Task<SyncState> GetAsync(string profileId, CancellationToken ct) => await LoadAsync(profileId, ct);

    public Task UpdateAsync(string profileId, Action<SyncState> change, CancellationToken ct) =>
        json.UpdateAsync(FileOf(profileId), new SyncState(), state => { change(state); return state; }, ct);

    /// <summary>Records what is now in this profile's game folder. One game has one playthrough per PC, so any other profile stops claiming it.</summary>
    public async Task RecordAsync(string profileId, LocalSave save, CancellationToken ct)
    {
        await UpdateAsync(profileId, state =>
        {
            state.Versions[save.PlaythroughId.ToString()] = save.Version;
            state.LocalOwner[save.GameId] = save.PlaythroughId;
        }, ct);

        foreach (var other in OtherProfiles(profileId))
        {
            var state = await LoadAsync(other, ct);
            if (state.LocalOwner.ContainsKey(save.GameId))
                await UpdateAsync(other, state => state.LocalOwner.Remove(save.GameId), ct);
        }
    }

    private IEnumerable<string> OtherProfiles(string profileId)
    {
        if (!Directory.Exists(paths.ProfilesFolder)) return [];
        return Directory.EnumerateDirectories(paths.ProfilesFolder).Select(Path.GetFileName)
            .OfType<string>()
            .Where(id => id != profileId && SafeId.IsValid(id) && File.Exists(paths.SyncStateFile(id)))
            .ToList();
    }

    private async Task<SyncState> LoadAsync(string profileId, CancellationToken ct)
        => await json.ReadAsync<SyncState>(FileOf(profileId), ct) ?? new SyncState();

    private string FileOf(string profileId) => paths.SyncStateFile(SafeId.RequireProfile(profileId));
}
