using ZaldeTro.Core;
using ZaldeTro.Contracts;
using System.Linq;

namespace ZaldeTro.Core;

/// <summary>Waiting uploads, per account: the durable list, the zips holding their bytes,
/// and delivery of those in order and one at a time, so one game's uploads can't race past
/// each other. Nothing here touches the wire - that's the sender. A failed upload waits
/// in the list for the next pass.</summary>
public sealed class SaveQueue
{
    private readonly QueuedZips _zips;
    private readonly SyncStateStore _store;
    private readonly SaveSender _sender;
    private readonly OneAtATime _one = new();

    public SaveQueue(QueuedZips zips, SyncStateStore store, SaveSender sender)
    {
        _zips = zips;
        _store = store;
        _sender = sender;
    }

    /// <summary>Queue the finished save and send the game's waiting uploads. The upload
    /// waits in the list until a send finishes it; a save this pass never reached
    /// reports "Offline".</summary>
    public async Task<SendResult> SendNowAsync(
        Account account, PendingUpload item, CancellationToken ct)
    {
        var queued = await _zips.AddAsync(account.ProfileId, item, ct);
        await _store.UpdateAsync(account.ProfileId, state => state.Uploads.Add(queued), ct);
        // The flush covers the game's whole lane; a save it didn't get to counts as offline.
        var lane = await FlushAsync(account, item.GameId, ct);
        lane.TryGetValue(queued.ZipPath, out var result);
        return result ?? new SendResult(SendStatus.Offline, null, 0, null);
    }

    /// <summary>Send whatever's waiting, oldest first: all of it, or one game's. Whole
    /// passes queue up, so only one sends at a time - one game's uploads never run past
    /// each other. The results name what each zip's turn decided; zips that are still
    /// waiting afterwards were never attempted.</summary>
    public async Task<IReadOnlyDictionary<string, SendResult>> FlushAsync(
        Account account, string? gameId, CancellationToken ct)
    {
        var results = new Dictionary<string, SendResult>();
        await _one.RunAsync(() => SendWaitingAsync(account, gameId, results, ct), ct);
        return results;
    }

    /// <summary>Send until the waiting list has nothing left to try, one save at a time.</summary>
    private async Task SendWaitingAsync(
        Account account, string? gameId,
        Dictionary<string, SendResult> results, CancellationToken ct)
    {
        while (true)
        {
            var item = await NextAsync(account.ProfileId, gameId, results, ct);
            if (item is null) return;
            var result = await _sender.SendAsync(account, item, ct);
            results[item.ZipPath] = result;

            // Offline stops the whole pass.
            if (result.Status == SendStatus.Offline) return;

            // A done retires the zip from the list and carries its answer onto the
            // playthrough's other waiting uploads.
            if (result.IsDone)
                await DoneAsync(account.ProfileId, item, result, ct);
        }
    }

    /// <summary>The oldest waiting zip, for the given game if one is named, not yet tried
    /// this pass.</summary>
    private async Task<PendingUpload?> NextAsync(
        string profileId, string? gameId,
        Dictionary<string, SendResult> tried, CancellationToken ct)
    {
        var state = await _store.GetAsync(profileId, ct);
        return state.Uploads
            .Where(u => (gameId is null || u.GameId == gameId) && !tried.ContainsKey(u.ZipPath))
            .OrderBy(u => u.At).FirstOrDefault();
    }

    /// <summary>Take one upload out of the list, after its save's answer landed, carry
    /// the saved content's content hash onto the playthrough's anchor for the next upload,
    /// and - when the server continued the id on a new name - re-name the still-waiting
    /// uploads of that playthrough to match.</summary>
    private async Task DoneAsync(
        string profileId, PendingUpload item, SendResult result, CancellationToken ct)
    {
        // One write: the list loses its entry, and the waiting uploads continue on from it.
        await _store.UpdateAsync(profileId, state =>
        {
            state.Uploads.RemoveAll(u => u.ZipPath == item.ZipPath);
            ContinueOn(state.Uploads, item, result);
        }, ct);

        await _zips.DoneAsync(item, result, ct);
    }

    /// <summary>Carry an accepted save's content hash onto the playthrough's anchor for the
    /// still-waiting uploads of the same game that are on that playthrough, or on none yet (the
    /// game's first upload made it), and move them onto it - re-named to match when the server
    /// continued the id on a new name.</summary>
    private static void ContinueOn(List<PendingUpload> waiting, PendingUpload done, SendResult result)
    {
        if (!result.Advances || result.PlaythroughId is not Guid id) return;
        for (var i = 0; i < waiting.Count; i++)
        {
            if (waiting[i].GameId != done.GameId || (waiting[i].PlaythroughId ?? id) != (done.PlaythroughId ?? id)) continue;

            // Only move forward: a kept-both answer always re-anchors, otherwise only
            // uploads based on an older revision do.
            if ((result.Status == SendStatus.KeptBoth || waiting[i].BaseRevision < result.Revision))
                waiting[i] = waiting[i] with
                {
                    PlaythroughId = id,
                    PlaythroughName = result.NewName ?? waiting[i].PlaythroughName,
                    BaseRevision = result.Revision,
                    BaseContentHash = done.ContentHash
                };
        }
    }
}
