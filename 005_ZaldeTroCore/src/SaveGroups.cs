using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The people who share games. A group is a profile that plays games — its saves and
/// playtime live under that one profile while its members sync against it.
///
/// No network: groups are made from the logins already present, so they form on their
/// own when those logins meet.
/// </summary>
public sealed partial class SaveGroups(AccountStore accounts, HouseholdCache household, SaveGroupStore store)
{
    /// <summary>The one on disk, by id.</summary>
    public Task<GroupOwner?> FindAsync(string id, CancellationToken ct) => store.FindAsync(id, ct);

    /// <summary>Every remembered one.</summary>
    public Task<IReadOnlyList<GroupOwner>> ListAsync(CancellationToken ct) => store.ListAsync(ct);
}
