namespace ZaldeTro.Core;

/// <summary>
/// The remembered groups: which people (and on which server) form each one.
/// A forgotten group re-forms from the accounts on the next request.
/// </summary>
public sealed class SaveGroupStore(AppDataPaths paths, AtomicJsonStore json)
{
    /// <summary>Every remembered one.</summary>
    public async Task<IReadOnlyList<GroupOwner>> ListAsync(CancellationToken ct) =>
        [.. (await LoadAsync(ct)).Values];

    /// <summary>The one on disk, by id.</summary>
    public async Task<GroupOwner?> FindAsync(string id, CancellationToken ct) =>
        (await LoadAsync(ct)).GetValueOrDefault(id);

    /// <summary>Remember it — no-op if already recorded, so repeated watching doesn't rewrite the file.</summary>
    public Task RememberAsync(GroupOwner owner, CancellationToken ct) => json.UpdateAsync(
        paths.SaveGroupsFile,
        new Dictionary<string, GroupOwner>(),
        groups =>
        {
            if (groups.TryGetValue(owner.Id, out var existing) && existing == owner)
            {
                return null;
            }
            groups[owner.Id] = owner;
            return groups;
        },
        ct);

    private async Task<Dictionary<string, GroupOwner>> LoadAsync(CancellationToken ct) =>
        await json.ReadAsync<Dictionary<string, GroupOwner>>(paths.SaveGroupsFile, ct) ?? [];
}
