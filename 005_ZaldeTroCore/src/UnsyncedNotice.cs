using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Telling someone saves are off for a game happens once.
/// </summary>
public sealed class UnsyncedNotice(SyncStateStore store)
{
    /// <summary>Remember a server answer until the player has been told.</summary>
    public Task NoteAsync(string profileId, string gameId, CancellationToken ct) => store.UpdateAsync(profileId, state =>
    {
        if (!state.UnsyncedTold.Contains(gameId) && !state.UnsyncedToTell.Contains(gameId))
            state.UnsyncedToTell.Add(gameId);
    }, ct);

    /// <summary>Returns the message once, whichever caller reaches it first; every later call is silence.</summary>
    public async Task<string?> TakeAsync(string profileId, string gameId, CancellationToken ct)
    {
        if (!(await store.GetAsync(profileId, ct)).UnsyncedToTell.Contains(gameId)) return null;
        var taken = false;
        await store.UpdateAsync(profileId, state => { if (taken = state.UnsyncedToTell.Remove(gameId)) state.UnsyncedTold.Add(gameId); }, ct);
        return taken ? SaveTexts.NotSynced : null;
    }
}
