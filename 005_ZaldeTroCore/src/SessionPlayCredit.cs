namespace ZaldeTro.Core;

/// <summary>
/// Credits a finished session to the other people who were playing it, not only whoever
/// happened to be signed in here.
/// </summary>
/// <remarks>
/// Everyone in the launch with an account gets the session added to their play history.
/// When the session's time went to a group, that group's members are skipped here.
/// </remarks>
public sealed class SessionPlayCredit
{
    private readonly SaveContextResolver _resolver;
    private readonly SaveGroups _groups;
    private readonly PlayHistorySync _history;

    public SessionPlayCredit(SaveContextResolver resolver, SaveGroups groups, PlayHistorySync history)
    {
        _resolver = resolver;
        _groups = groups;
        _history = history;
    }

    public async Task CreditAsync(GameLaunch launch, GameSession session, bool groupHasTime, CancellationToken ct)
    {
        var group = groupHasTime && launch.GroupId is { } groupId
            ? await _groups.FindAsync(groupId, ct)
            : null;
        var members = group?.UserIds ?? [];
        foreach (var profileId in launch.Everyone.Distinct())
        {
            var account = await _resolver.AccountOfAsync(profileId, ct);
            if (account is not null && !members.Contains(account.UserId))
                await _history.AddAsync(account, session, ct);
        }
    }
}
