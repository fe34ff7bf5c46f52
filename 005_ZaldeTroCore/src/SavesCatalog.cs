using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// What the Saves screen shows: this folder's playthroughs, and which one is current.
///
/// The hub is asked once, within a fixed budget. Without a listing from it the screen reports
/// the folder as waiting to sync.
/// </summary>
public sealed class SavesCatalog
{
    private static readonly TimeSpan Budget = TimeSpan.FromSeconds(8);

    private readonly SaveStatusService status;
    private readonly IPlaythroughClient client;
    private readonly CurrentPlaythroughs current;
    private readonly BranchNotices notices;

    public SavesCatalog(SaveStatusService status, IPlaythroughClient client,
        CurrentPlaythroughs current, BranchNotices notices)
    {
        this.status = status;
        this.notices = notices;
        this.client = client;
        this.current = current;
    }

    /// <summary>This account's copy of the listing, with no network at all.</summary>
    public Task<GamePlaythroughs?> LocalAsync(string profileId, Game game, CancellationToken ct)
        => current.CachedListAsync(profileId, game.Id, ct);

    /// <summary>The overview of the folder. <paramref name="early"/> is handed the hub's listing
    /// as soon as it arrives, before the rest of the overview is ready.</summary>
    public async Task<SavesOverview> LoadAsync(string profileId, Game game, CancellationToken ct,
        Action<GamePlaythroughs?>? early = null)
    {
        var shown = await ListAsync(profileId, game, early, ct);
        var notice = await notices.GetAsync(profileId, game.Id, ct);
        return notice is null ? shown : shown with { Notice = BranchNotices.Text(notice) };
    }

    /// <summary>Dismisses the branch notice for this game.</summary>
    public Task AcknowledgeAsync(string profileId, Game game, CancellationToken ct)
        => notices.AcknowledgeAsync(profileId, game.Id, ct);

    private async Task<SavesOverview> ListAsync(string profileId, Game game, Action<GamePlaythroughs?>? early,
        CancellationToken ct)
    {
        var account = await status.AccountOfAsync(profileId, ct);
        var asking = account is null ? null : AskHubAsync(account, game, async found =>
        {
            // Remember the listing before early sees it, so the next open still has the names.
            await current.RememberListAsync(profileId, found, ct);
            early?.Invoke(found);
        }, ct);

        var info = await status.GetAsync(profileId, game, ct);

        var reply = asking is null ? null : await asking;

        if (info.Context is null
            || info.Status is SaveStatus.SignedOut or SaveStatus.ServerChanged)
        {
            return new SavesOverview(info, null, info.Problem);
        }

        var listing = reply?.Value;

        if (listing is null)
        {
            return new SavesOverview(info with { Status = SaveStatus.WaitingToSync }, null,
                reply?.Problem ?? HubApi.Unreachable);
        }
        return new SavesOverview(info, listing, null);
    }

    /// <summary>Asks the hub once, inside the screen's budget, and hands a listing that comes back
    /// to <paramref name="listed"/>.</summary>
    private async Task<ApiResult<GamePlaythroughs>> AskHubAsync(Account account, Game game,
        Func<GamePlaythroughs, Task> listed, CancellationToken ct)
    {
        var list = await NetworkBudget.RunAsync(Budget, ct, token => client.ListAsync(account, game.Id, token));
        if (list?.Value is { } found)
        {
            await listed(found);
        }
        return list;
    }
}
