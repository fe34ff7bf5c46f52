using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Finds a profile carrying a given name that no account here is linked to and no known
/// household member uses as their own.
/// </summary>
public sealed class UnlinkedProfileFinder
{
    private ProfileStore _profiles;
    private AccountStore _accounts;
    private HouseholdCache _household;

    public UnlinkedProfileFinder(ProfileStore profiles, AccountStore accounts, HouseholdCache household)
    {
        _profiles = profiles;
        _accounts = accounts;
        _household = household;
    }

    /// <summary>
    /// Excludes profiles someone here already uses as themself, whether or not anyone is
    /// signed in as them on this machine. The name is matched case-insensitively after trimming.
    /// </summary>
    public async Task<Profile?> FindAsync(string name, CancellationToken ct)
    {
        var linked = (await _accounts.ListAsync(ct)).Select(a => a.ProfileId).ToHashSet();
        linked.UnionWith((await _household.ListAsync(ct)).Select(p => p.ProfileId));

        return (await _profiles.ListAsync(ct)).FirstOrDefault(p =>
            !linked.Contains(p.Id) && string.Equals(p.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
    }
}
