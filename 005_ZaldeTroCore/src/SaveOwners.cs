using ZaldeTro.Core;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Who owns saves right now: a group owner when more than one player is in,
/// otherwise the host on their own.</summary>
public record SaveOwner(string Id, string Title, GroupOwner? Group)
{
    public bool IsGroup => Group is not null;
}

/// <summary>The current owner, or why there is none.</summary>
public record SaveOwnerResult(SaveOwner? Owner, string? Error);

public sealed class SaveOwners
{
    private readonly PlayerRoster _players;
    private readonly SaveGroups _groups;

    public SaveOwners(PlayerRoster players, SaveGroups groups)
    {
        _players = players;
        _groups = groups;
    }

    public async Task<SaveOwnerResult> CurrentAsync(CancellationToken ct)
    {
        var members = _players.Group.Members;
        if (members.Count > 1)
        {
            var group = await _groups.EnsureAsync(
                [.. members.Select(m => m.Id)], ct);
            return group.Value is { } owner
                ? new SaveOwnerResult(new SaveOwner(owner.Id, owner.Title, owner), null)
                : new SaveOwnerResult(null, group.Error);
        }
        var host = _players.Host;
        return new SaveOwnerResult(host is null ? null : new SaveOwner(host.Id, host.Name, null), null);
    }
}
