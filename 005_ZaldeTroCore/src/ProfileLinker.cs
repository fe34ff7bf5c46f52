using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Finds, or makes, the local profile that a person signed in on a server
/// belongs to.</summary>
public sealed class ProfileLinker
{
    public ProfileLinker(ProfileStore profiles, AccountStore accounts, UnlinkedProfileFinder unlinked, HouseholdCache household)
    {
        Profiles = profiles;
        Accounts = accounts;
        Unlinked = unlinked;
        Household = household;
    }

    private ProfileStore Profiles { get; }
    private AccountStore Accounts { get; }
    private UnlinkedProfileFinder Unlinked { get; }
    private HouseholdCache Household { get; }

    /// <summary>The profile for someone who has just signed in. A person already known
    /// keeps their profile; the very first sign-in on this device takes the last-used
    /// (or first) profile; anyone else gets one matched or made by name.</summary>
    public async Task<string> ProfileIdForAsync(string serverUrl, LoginResponse login, CancellationToken ct)
    {
        string? linked = await LinkedAsync(serverUrl, login.UserId, ct);
        if (linked is not null) return linked;

        if ((await Accounts.ListAsync(ct)).Count == 0)
        {
            Profile? existing = await Profiles.GetLastUsedAsync(ct) ?? (await Profiles.ListAsync(ct)).FirstOrDefault();
            if (existing is not null) return existing.Id;
        }

        return await ProfileForNameAsync(login.Name, login.UserEmail, login.UserId, ct);
    }

    /// <summary>The profile for a household member known by id and name.</summary>
    public async Task<string> ProfileIdForPersonAsync(string serverUrl, Guid userId, string name, CancellationToken ct)
        => await LinkedAsync(serverUrl, userId, ct)
           ?? await ProfileForNameAsync(name, userId.ToString("N"), userId, ct);

    // The profile already tied to this person, from the signed-in accounts or the
    // household list.
    private async Task<string?> LinkedAsync(string serverUrl, Guid userId, CancellationToken ct)
        => (await Accounts.FindAsync(serverUrl, userId, ct))?.ProfileId
           ?? (await Household.FindAsync(serverUrl, userId, ct))?.ProfileId;

    // An unlinked profile with this name, else a new one under the name or the fallback,
    // else the person's id.
    private async Task<string> ProfileForNameAsync(string name, string fallbackName, Guid userId, CancellationToken ct)
    {
        Profile? found = await Unlinked.FindAsync(name, ct);
        if (found is not null) return found.Id;

        Profile? added = (await Profiles.AddAsync(name, ct)).Profile
                         ?? (await Profiles.AddAsync(fallbackName, ct)).Profile;
        return added?.Id ?? userId.ToString("N");
    }
}
