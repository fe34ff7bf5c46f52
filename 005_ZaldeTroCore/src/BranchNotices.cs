using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Reads back, and clears, the notice left by the last time a branch was made here.
///
/// Reading never writes anything. Clearing happens when you say you have seen it.
/// </summary>
public sealed class BranchNotices
{
    private readonly SyncStateStore store;

    public BranchNotices(SyncStateStore store)
    {
        this.store = store;
    }

    /// <summary>The notice for a game, if a conflict was resolved as a branch there.</summary>
    public async Task<BranchNotice?> GetAsync(string profileId, string gameId, CancellationToken ct)
    {
        var state = await store.GetAsync(profileId, ct);
        return state.BranchNotices.GetValueOrDefault(gameId);
    }

    /// <summary>Forgets the notice, so it is not shown again.</summary>
    public Task AcknowledgeAsync(string profileId, string gameId, CancellationToken ct)
        => store.UpdateAsync(profileId, state => state.BranchNotices.Remove(gameId), ct);

    /// <summary>The words shown to you, in one line.</summary>
    public static string Text(BranchNotice notice) =>
        $"Played on two devices: both kept — {notice.FromName} and {notice.BranchName}";
}
