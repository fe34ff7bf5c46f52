using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The profiles on this machine.
///
/// Every change goes through <see cref="AtomicJsonStore.UpdateAsync"/>, which applies it to the
/// file's current contents. Mutations return a <see cref="ProfileResult"/> instead of
/// throwing into the shell, which is what lets the shell tell you what was wrong rather
/// than failing with a stack trace.
/// </summary>
public sealed class ProfileStore
{
    private const int MaxNameLength = 50;
    private const string NotFound = "The profile does not exist.";

    private readonly AppDataPaths paths;
    private readonly AtomicJsonStore json;

    public ProfileStore(AppDataPaths paths, AtomicJsonStore json)
    {
        this.paths = paths;
        this.json = json;
    }

    /// <summary>Every profile, in the order you made them.</summary>
    public async Task<IReadOnlyList<Profile>> ListAsync(CancellationToken ct)
        => (await LoadAsync(ct)).Profiles;

    /// <summary>The profile you used last — what the game and the shell open as.</summary>
    public async Task<Profile?> GetLastUsedAsync(CancellationToken ct)
    {
        var data = await LoadAsync(ct);
        return data.Profiles.FirstOrDefault(p => p.Id == data.LastUsedId);
    }

    /// <summary>
    /// Makes a new profile with its own id, derived from its name and unique among the others.
    /// </summary>
    public Task<ProfileResult> AddAsync(string name, CancellationToken ct)
        => ChangeAsync(data => Add(data, name), ct);

    /// <summary>Shows this profile under another name. Its id is unchanged.</summary>
    public Task<ProfileResult> RenameAsync(string id, string name, CancellationToken ct)
        => ChangeAsync(data => Rename(data, id, name), ct);

    /// <summary>
    /// Makes the profile the one the game and the shell open as.
    /// Returns false when there is no profile with that id.
    /// </summary>
    public async Task<bool> SetLastUsedAsync(string id, CancellationToken ct)
        => (await ChangeAsync(data => SetLastUsed(data, id), ct)).Error is null;

    // ------------------------------------------------------------------
    // Pure changes on a copy of the data
    // ------------------------------------------------------------------

    private static (ProfileData Data, ProfileResult Result) Add(ProfileData data, string name)
    {
        var clean = name.Trim();
        var baseId = Slug.From(clean, MaxNameLength);
        if (!IsValidName(clean) || baseId.Length == 0)
        {
            return (data, Fail("Enter a name with letters or digits (at most 50 characters)."));
        }

        var existingIds = data.Profiles.Select(p => p.Id).ToHashSet();
        var profile = new Profile(Slug.Unique(baseId, existingIds), clean, 1);
        // A new profile goes at the end of the list.
        var updated = data with
        {
            Profiles = [.. data.Profiles, profile],
        };
        return (updated, new ProfileResult(profile, null));
    }

    private static (ProfileData Data, ProfileResult Result) Rename(
        ProfileData data, string id, string name)
    {
        var clean = name.Trim();
        var profile = Find(data, id);
        if (profile is null)
        {
            return (data, Fail(NotFound));
        }

        if (!IsValidName(clean))
        {
            return (data, Fail("Enter a name (at most 50 characters)."));
        }

        var renamed = profile with { Name = clean, Revision = profile.Revision + 1 };
        var profiles = data.Profiles.Select(p => p.Id == id ? renamed : p).ToList();
        return (data with { Profiles = profiles }, new ProfileResult(renamed, null));
    }

    private static (ProfileData Data, ProfileResult Result) SetLastUsed(ProfileData data, string id)
    {
        var profile = Find(data, id);
        if (profile is null)
        {
            return (data, Fail(NotFound));
        }

        // Moving the last-used id is not a revision bump.
        return (data with { LastUsedId = id }, new ProfileResult(profile, null));
    }

    private static Profile? Find(ProfileData data, string id)
        => data.Profiles.FirstOrDefault(p => p.Id == id);

    private static bool IsValidName(string clean) => clean.Length is > 0 and <= MaxNameLength;

    private static ProfileResult Fail(string error) => new(null, error);

    // ------------------------------------------------------------------
    // Reading and applying a change
    // ------------------------------------------------------------------

    private async Task<ProfileResult> ChangeAsync(
        Func<ProfileData, (ProfileData Data, ProfileResult Result)> change, CancellationToken ct)
    {
        var outcome = new ProfileResult(null, null);
        await json.UpdateAsync<ProfileData>(
            paths.ProfilesFile,
            new ProfileData([], null),
            data =>
            {
                var (next, result) = change(data);
                outcome = result;
                // A change that failed writes nothing at all.
                return result.Error is null ? next : null;
            },
            ct);
        return outcome;
    }

    private async Task<ProfileData> LoadAsync(CancellationToken ct) =>
        await json.ReadAsync<ProfileData>(paths.ProfilesFile, ct) ?? new ProfileData([], null);
}
