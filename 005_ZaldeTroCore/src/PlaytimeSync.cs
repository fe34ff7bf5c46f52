using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Sends per-playthrough playtime, queuing it in the profile's own state file when
/// the hub cannot be reached. Retried with every save upload and on exit.
/// </summary>
public sealed class PlaytimeSync(IPlaythroughClient client, SyncStateStore store, CurrentPlaythroughs current,
    PlayHistorySync history)
{
    public async Task AddAsync(Account account, string gameId, GameSession session, CancellationToken ct)
    {
        var seconds = (long)session.Duration.TotalSeconds;
        if (seconds <= 0)
        {
            return;
        }

        var target = await TargetAsync(account, gameId, ct);
        var play = new PendingPlay(gameId, target, seconds, session.End);
        if (!await SendAsync(account, play, ct))
        {
            await store.UpdateAsync(account.ProfileId, state => state.Plays.Add(play), ct);
        }
    }

    public async Task FlushAsync(Account account, CancellationToken ct)
    {
        await history.FlushAsync(account, ct);

        var state = await store.GetAsync(account.ProfileId, ct);
        foreach (var play in state.Plays)
        {
            if (!await SendAsync(account, play, ct))
            {
                return; // offline again; keep the rest queued
            }

            await store.UpdateAsync(account.ProfileId, s => s.Plays.Remove(play), ct);
        }
    }

    // Against the cached selection first so logging a session offline does not dump what
    // was started there on another playthrough later; a 409 picks up anything that switched since.
    private async Task<Guid> TargetAsync(Account account, string gameId, CancellationToken ct)
    {
        var cached = await current.CachedAsync(account.ProfileId, gameId, ct);
        if (cached is not null)
        {
            return cached.Id;
        }

        var lookup = await NetworkBudget.RunAsync(NetworkBudget.Lookup, ct,
            token => current.EnsureAsync(account, gameId, token));
        return lookup?.Id ?? Guid.Empty;
    }

    private async Task<bool> SendAsync(Account account, PendingPlay play, CancellationToken ct)
    {
        var attempt = 0;
        while (attempt < 2)
        {
            var found = await client.ListAsync(account, play.GameId, ct);
            if (found is not { Value: { } playthroughs })
            {
                return false;
            }

            var target = playthroughs.Playthroughs.FirstOrDefault(p => p.Id == play.PlaythroughId)
                         ?? playthroughs.Playthroughs.FirstOrDefault(p => p.Id == playthroughs.CurrentId)
                         ?? await current.EnsureAsync(account, play.GameId, ct);
            if (target is null)
            {
                return false;
            }

            var update = new PlaythroughPlayUpdate(play.Seconds, play.LastPlayed, target.PlayRevision);
            var sent = await client.AddPlayAsync(account, target.Id, update, ct);
            if (sent.IsOk)
            {
                return true;
            }

            if (sent.Status != 409)
            {
                return false;
            }

            attempt++; // someone switched playthroughs between the lookup and the write
        }

        return false;
    }
}
