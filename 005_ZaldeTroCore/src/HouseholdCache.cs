namespace ZaldeTro.Core;

/// <summary>
/// The household as last read, for the profile list to show when the host cannot
/// be reached.
/// </summary>
public sealed class HouseholdCache
{
    private readonly AppDataPaths paths;
    private readonly AtomicJsonStore json;

    public HouseholdCache(AppDataPaths paths, AtomicJsonStore json)
    {
        this.paths = paths;
        this.json = json;
    }

    /// <summary>Every household member last read, in no particular order.</summary>
    public async Task<IReadOnlyList<KnownPerson>> ListAsync(CancellationToken ct)
        => (await LoadAsync(ct)).People;

    /// <summary>The member a profile was mirrored from, or null when none of them was.</summary>
    public async Task<KnownPerson?> FindByProfileAsync(string profileId, CancellationToken ct)
    {
        var data = await LoadAsync(ct);
        return data.People.FirstOrDefault(p => p.ProfileId == profileId);
    }

    /// <summary>The person read from a host under a user id.</summary>
    public async Task<KnownPerson?> FindAsync(string serverUrl, Guid userId, CancellationToken ct)
    {
        var data = await LoadAsync(ct);
        return data.People.FirstOrDefault(p => p.ServerUrl == serverUrl && p.UserId == userId);
    }

    /// <summary>
    /// Replaces what was last read from a host, so someone who has left it does not
    /// stay in the list. People read from other hosts are kept.
    /// </summary>
    public Task ReplaceAsync(string serverUrl, IReadOnlyList<KnownPerson> people, CancellationToken ct)
        => json.UpdateAsync(
            paths.HouseholdFile,
            new HouseholdData([]),
            data =>
            {
                var kept = new List<KnownPerson>();
                kept.AddRange(data.People.Where(p => p.ServerUrl != serverUrl));
                kept.AddRange(people);
                return new HouseholdData(kept);
            },
            ct);

    private async Task<HouseholdData> LoadAsync(CancellationToken ct)
        => await json.ReadAsync<HouseholdData>(paths.HouseholdFile, ct) ?? new HouseholdData([]);
}
