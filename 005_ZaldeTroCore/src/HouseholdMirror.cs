using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Writes a host's household overview onto this device: each member as a linked
/// profile, keeping its name and current playthroughs in step with the host.
/// </summary>
public sealed class HouseholdMirror
{
    private readonly ProfileLinker linker;
    private readonly ProfileStore profiles;
    private readonly SyncStateStore state;

    public HouseholdMirror(ProfileLinker linker, ProfileStore profiles, SyncStateStore state)
    {
        this.linker = linker;
        this.profiles = profiles;
        this.state = state;
    }

    /// <summary>
    /// Writes the household onto the profiles on this device and hands back what was
    /// read, for the cache the profile list shows when a host cannot be reached.
    /// </summary>
    public async Task<IReadOnlyList<KnownPerson>> MirrorAsync(string serverUrl, Household household, CancellationToken ct)
    {
        var people = new List<KnownPerson>();
        foreach (var user in household.Users)
        {
            var profileId = await linker.ProfileIdForPersonAsync(serverUrl, user.Id, user.Name, ct);
            await KeepNameAsync(profileId, user.Name, ct);
            await RememberCurrentAsync(profileId, user, ct);
            people.Add(new KnownPerson(serverUrl, user.Id, user.Name, profileId, user.HasPin, user.Pin, user.Playthroughs));
        }

        return people;
    }

    /// <summary>
    /// Keeps a mirrored profile under the host's name. Renaming is done only when the
    /// name has actually changed.
    /// </summary>
    private async Task KeepNameAsync(string profileId, string name, CancellationToken ct)
    {
        var profile = (await profiles.ListAsync(ct)).FirstOrDefault(p => p.Id == profileId);
        if (profile is not null && profile.Name != name)
        {
            await profiles.RenameAsync(profileId, name, ct);
        }
    }

    /// <summary>
    /// Records each game's current, visible playthrough for the profile. Left alone
    /// when nothing has changed, so a refresh of an unchanged household does not
    /// write the file.
    /// </summary>
    private async Task RememberCurrentAsync(string profileId, HouseholdUser user, CancellationToken ct)
    {
        var current = user.Playthroughs.Where(p => p is { IsCurrent: true, Hidden: false }).ToList();
        var saved = await state.GetAsync(profileId, ct);
        var known = saved.Current;
        if (current.All(p => known.GetValueOrDefault(p.GameId) == new CurrentPlaythrough(p.Id, p.Name)))
        {
            return;
        }

        await state.UpdateAsync(profileId, state =>
        {
            foreach (var playthrough in current)
            {
                state.Current[playthrough.GameId] = new CurrentPlaythrough(playthrough.Id, playthrough.Name);
            }
        }, ct);
    }
}
