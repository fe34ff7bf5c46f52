namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

/// <summary>
/// The per-profile game-history store: one JSON file per profile.
/// </summary>
public sealed class PlayHistoryStore(AppDataPaths paths, AtomicJsonStore json)
{
    public async Task<IReadOnlyDictionary<string, GamePlay>> GetAsync(string profileId, CancellationToken ct) =>
        await json.ReadAsync<Dictionary<string, GamePlay>>(FileOf(profileId), ct) ?? new Dictionary<string, GamePlay>();

    /// <summary>Fold one launch's wall time into its game's record.</summary>
    public Task RecordAsync(string profileId, GameSession session, CancellationToken ct) =>
        UpdateAsync(profileId, history =>
        {
            var total = history.TryGetValue(session.GameId, out var e) ? e.TotalPlaytime : TimeSpan.Zero;
            history[session.GameId] = new(session.End, total + session.Duration);
        }, ct);

    /// <summary>
    /// Seed the store with the hub's records plus any sessions still owed
    /// to it, taking the greater of each value.
    /// </summary>
    public Task MergeHubAsync(string profileId, IEnumerable<GamePlayInfo> hub, IReadOnlyList<PendingHistory> owed, CancellationToken ct) =>
        UpdateAsync(profileId, history =>
        {
            foreach (var info in hub)
            {
                var queued = owed.Where(p => p.GameId == info.GameId).ToList();
                var total = TimeSpan.FromSeconds(info.TotalSeconds + queued.Sum(p => p.Seconds));
                var last = queued.Select(p => p.LastPlayed).Append(info.LastPlayed).Max();
                history[info.GameId] = history.TryGetValue(info.GameId, out var e)
                    ? new(e.LastPlayed > last ? e.LastPlayed : last, e.TotalPlaytime > total ? e.TotalPlaytime : total)
                    : new(last, total);
            }
        }, ct);

    private Task UpdateAsync(string profileId, Action<Dictionary<string, GamePlay>> change, CancellationToken ct) =>
        json.UpdateAsync(FileOf(profileId), new Dictionary<string, GamePlay>(), history => { change(history); return history; }, ct);

    private string FileOf(string profileId) => paths.PlayHistoryFile(SafeId.RequireProfile(profileId));
}
