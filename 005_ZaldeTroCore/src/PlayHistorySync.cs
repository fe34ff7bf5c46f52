using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Adds a stopped session's time to the hub's account-wide figure, and fetches the hub's play histories
/// so game details can show the newest play across every signed-in device.
///
/// Owed time is kept in the sync state until the hub takes it, added on top of the hub's own total.
/// The hub's totals are re-read at most every thirty seconds unless there is time to send.
/// </summary>
public sealed class PlayHistorySync
{
    private static readonly TimeSpan Fresh = TimeSpan.FromSeconds(30);
    private const int Attempts = 3;

    private readonly IPlayHistoryClient client;
    private readonly SyncStateStore state;
    private readonly PlayHistoryStore store;
    private readonly IClock clock;
    private readonly SemaphoreSlim _one = new(1, 1);
    private readonly Dictionary<string, DateTimeOffset> _asked = new();

    public PlayHistorySync(IPlayHistoryClient client, SyncStateStore state, PlayHistoryStore store, IClock clock)
    {
        this.client = client;
        this.state = state;
        this.store = store;
        this.clock = clock;
    }

    /// <summary>Records a stopped session's time on the hub. Until the hub takes it, it waits in the sync state.</summary>
    public async Task AddAsync(Account account, GameSession session, CancellationToken ct)
    {
        long seconds = (long)session.Duration.TotalSeconds;
        if (seconds <= 0 || account.Group != null)
        {
            return;
        }
        var play = new PendingHistory(session.GameId, seconds, session.End);
        await state.UpdateAsync(account.ProfileId, s => Keep(s.History, play), ct);
        await FlushAsync(account, ct);
    }

    /// <summary>Gives the hub whatever time is owed to it. A group member's time is not sent.</summary>
    public Task<bool> FlushAsync(Account account, CancellationToken ct) =>
        account.Group == null ? LockedAsync(() => SyncAsync(account, send: true, ct), ct) : Task.FromResult(false);

    public Task<bool> RefreshIfDueAsync(Account account, CancellationToken ct) =>
        LockedAsync(() => IsFresh(account) ? Task.FromResult(true) : SyncAsync(account, send: false, ct), ct);

    private bool IsFresh(Account account) => _asked.TryGetValue(account.ProfileId, out DateTimeOffset asked) && clock.UtcNow - asked < Fresh;

    /// <summary>Fetches the hub's totals, sends what is owed when asked to, merges the result locally, and only then marks the read as fresh.</summary>
    private async Task<bool> SyncAsync(Account account, bool send, CancellationToken ct)
    {
        var hub = new Dictionary<string, GamePlayInfo>();
        if (!await ReloadAsync(account, hub, ct))
        {
            return false;
        }
        if (send)
        {
            await SendAsync(account, hub, ct);
        }
        await store.MergeHubAsync(account.ProfileId, hub.Values, (await state.GetAsync(account.ProfileId, ct)).History, ct);
        _asked[account.ProfileId] = clock.UtcNow;
        return true;
    }

    /// <summary>Writes each owed game into the hub's total, a game at a time, stopping at the first one that does not take.</summary>
    private async Task SendAsync(Account account, Dictionary<string, GamePlayInfo> hub, CancellationToken ct)
    {
        foreach (PendingHistory play in (await state.GetAsync(account.ProfileId, ct)).History.ToList())
        {
            if (!await SendOneAsync(account, play, hub, ct))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Writes one game into the hub's own total. When the hub reports a conflict, its totals are re-read
    /// and the write is tried again on top of them, a few times at most.
    /// </summary>
    private async Task<bool> SendOneAsync(
        Account account, PendingHistory play, Dictionary<string, GamePlayInfo> hub, CancellationToken ct)
    {
        for (int attempt = 0; attempt < Attempts; attempt++)
        {
            hub.TryGetValue(play.GameId, out GamePlayInfo? current);
            long total = (current?.TotalSeconds ?? 0) + play.Seconds;
            DateTimeOffset last = current == null || current.LastPlayed < play.LastPlayed ? play.LastPlayed : current.LastPlayed;
            ApiResult<GamePlayInfo> result = await client.PutAsync(
                account, play.GameId, new GamePlayUpdate(total, last, current?.Revision ?? 0), ct);
            if (result.IsOk && result.Value is { } saved)
            {
                hub[play.GameId] = saved;
                await state.UpdateAsync(account.ProfileId, s => Settle(s.History, play), ct);
                return true;
            }
            if (result.Status != 409 || !await ReloadAsync(account, hub, ct))
            {
                return false;
            }
        }
        return false;
    }

    private async Task<bool> ReloadAsync(Account account, Dictionary<string, GamePlayInfo> hub, CancellationToken ct)
    {
        if (await client.ListAsync(account, ct) is not { Value: { } list })
        {
            return false;
        }
        hub.Clear();
        foreach (GamePlayInfo info in list)
        {
            hub[info.GameId] = info;
        }
        return true;
    }

    /// <summary>One sweep at a time, so a startup flush and a game stopping behind it cannot send the same play twice.</summary>
    private async Task<bool> LockedAsync(Func<Task<bool>> work, CancellationToken ct)
    {
        await _one.WaitAsync(ct);
        try
        {
            return await work();
        }
        finally
        {
            _one.Release();
        }
    }

    /// <summary>Adds a play for its game, or grows the one already owed: only the total is sent, not a list of sessions.</summary>
    private static void Keep(List<PendingHistory> owed, PendingHistory play)
    {
        int at = owed.FindIndex(p => p.GameId == play.GameId);
        if (at < 0)
        {
            owed.Add(play);
            return;
        }
        owed[at] = new PendingHistory(play.GameId, owed[at].Seconds + play.Seconds, play.LastPlayed > owed[at].LastPlayed ? play.LastPlayed : owed[at].LastPlayed);
    }

    /// <summary>Takes a sent play off what is owed, leaving whatever accumulated while it was in flight.</summary>
    private static void Settle(List<PendingHistory> owed, PendingHistory sent)
    {
        int at = owed.FindIndex(p => p.GameId == sent.GameId);
        if (at < 0)
        {
            return;
        }
        if (owed[at].Seconds > sent.Seconds)
        {
            owed[at] = owed[at] with { Seconds = owed[at].Seconds - sent.Seconds };
            return;
        }
        owed.RemoveAt(at);
    }
}
