using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed partial class SaveGroups
{
    /// <summary>Shown when the chosen people can't form a group.</summary>
    public const string NeedsAccounts = "Everyone who plays together needs an account on the same server.";

    /// <summary>
    /// Every group <paramref name="userId"/> is seen in — the right ones on a new
    /// server, where (server URL, user id) is a login's identity. Sourced from the
    /// remembered groups, not from current logins.
    /// </summary>
    public async Task<IReadOnlyList<GroupOwner>> OfAsync(Guid userId, CancellationToken ct)
    {
        return (await store.ListAsync(ct)).Where(g => g.Members.Any(m => m.UserId == userId)).ToList();
    }

    /// <summary>
    /// The group for <paramref name="profileIds"/>, creating it when they are exactly
    /// the people behind one — the same server and two to four of them. Creation is
    /// deterministic (see <see cref="GroupIds"/>), so every machine reaches the same group;
    /// persisting it is what keeps it up when logins come and go afterwards.
    /// </summary>
    public async Task<ApiResult<GroupOwner>> EnsureAsync(IReadOnlyList<string> profileIds, CancellationToken ct)
    {
        var people = new List<(string Server, GroupMemberRef Member)>();
        foreach (var profileId in profileIds.Distinct())
        {
            if (await WhoAsync(profileId, ct) is not { } who)
            {
                return ApiResult<GroupOwner>.Fail(NeedsAccounts, 0);
            }
            people.Add(who);
        }

        var userIds = people.Select(p => p.Member.UserId).Distinct().ToList();
        if (people.Select(p => p.Server).Distinct().Count() != 1 ||
            userIds.Count != people.Count ||
            people.Count is < PlayGroups.MinMembers or > PlayGroups.MaxMembers)
        {
            return ApiResult<GroupOwner>.Fail(NeedsAccounts, 0);
        }

        var members = people.Select(p => p.Member).OrderBy(m => m.Name, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(m => m.UserId).ToList();
        var owner = new GroupOwner(GroupIds.Of(people[0].Server, userIds), people[0].Server, members);
        await store.RememberAsync(owner, ct);
        return ApiResult<GroupOwner>.Ok(owner);
    }

    /// <summary>
    /// The login an observer acts as for a group — the one live login behind a member
    /// on the group's own server, else the first member's saved login or cached
    /// directory entry, else null ("can't reach this save right now"). Never a login
    /// on another server: pointing the group at a different machine would mean acting
    /// as someone else there, which is exactly what membership is not.
    /// </summary>
    public async Task<Account?> AccountAsync(GroupOwner owner, CancellationToken ct)
    {
        foreach (var member in owner.Members)
        {
            if (await accounts.FindAsync(owner.ServerUrl, member.UserId, ct) is { } live &&
                await accounts.GetTokenAsync(live.Key, ct) is not null)
            {
                return live.ForGroup(owner);
            }
        }

        var seat = owner.Members[0];
        var known = await household.FindAsync(owner.ServerUrl, seat.UserId, ct);
        var saved = await accounts.FindAsync(owner.ServerUrl, seat.UserId, ct);
        return (saved ?? known?.AsAccount())?.ForGroup(owner);
    }

    /// <summary>Which server a profile's person is signed into, as a group member line — a live login first, else where the cached directory has them.</summary>
    private async Task<(string Server, GroupMemberRef Member)?> WhoAsync(string profileId, CancellationToken ct)
    {
        if (await accounts.ListAsync(ct) is { } logins && logins.FirstOrDefault(a => a.ProfileId == profileId) is { } live)
        {
            return (live.ServerUrl, new GroupMemberRef(profileId, live.UserId, live.Name));
        }
        if (await household.FindByProfileAsync(profileId, ct) is { } heard)
        {
            return (heard.ServerUrl, new GroupMemberRef(profileId, heard.UserId, heard.Name));
        }
        return null;
    }
}
