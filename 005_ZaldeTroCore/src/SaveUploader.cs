namespace ZaldeTro.Core;

/// <summary>
/// Which run a save is sent as, and the version it builds on.
/// </summary>
public record UploadPlan(Guid? PlaythroughId, string Name, int BaseRevision, bool Force = false, string? BaseHash = null);

/// <summary>
/// Sends a game's current save as a version of a run. "Save to cloud" is this with a chosen
/// run and otherwise the same flow; nothing about automatic saving is special.
/// </summary>
public sealed class SaveUploader
{
    private readonly SavePacker _packer;
    private readonly SaveQueue _queue;
    private readonly SyncStateStore _store;
    private readonly SaveWorkFolder _work;

    public SaveUploader(SavePacker packer, SaveQueue queue, SyncStateStore store, SaveWorkFolder work)
    {
        _packer = packer;
        _queue = queue;
        _store = store;
        _work = work;
    }

    /// <summary>
    /// Packs the game's save and sends it for the chosen run. The queue answers Uploaded,
    /// KeptBoth or Queued and never leaves a failure hanging, so the outcome here is final.
    /// </summary>
    public async Task<UploadOutcome> UploadAsync(SaveContext context, UploadPlan plan, CancellationToken ct)
    {
        var packed = await _packer.PackAsync(context, ct);
        var save = packed.Save;
        if (save is null) return UploadOutcome.NothingToUpload;

        // Skip, unless forced, when the chosen run already owns this game here and the last
        // version the Hub accepted for it has this exact content.
        var state = await _store.GetAsync(context.ProfileId, ct);
        if (!plan.Force && IsSynced(state, context.Game.Id, plan, save))
        {
            // Never queued, so nothing will ever take this file.
            _work.Remove(save.ZipPath);
            return UploadOutcome.Unchanged;
        }

        var pending = new PendingUpload(
            context.Game.Id, plan.PlaythroughId, plan.Name, plan.BaseRevision,
            save.ZipPath, save.Sha256, save.ContentHash, DateTimeOffset.MinValue, BaseContentHash: plan.BaseHash);

        var result = await _queue.SendNowAsync(context.Account, pending, ct);
        return result.Status switch
        {
            SendStatus.Uploaded => UploadOutcome.Uploaded,
            SendStatus.KeptBoth => UploadOutcome.KeptBoth,
            SendStatus.AlreadySynced or SendStatus.TookHub => UploadOutcome.Unchanged,
            _ => UploadOutcome.Queued,
        };
    }

    private static bool IsSynced(SyncState state, string gameId, UploadPlan plan, PackedSave save)
    {
        if (plan.PlaythroughId is not { } run) return false;
        if (state.LocalOwner.GetValueOrDefault(gameId) != run) return false;
        return state.Versions.GetValueOrDefault(run.ToString())?.ContentHash == save.ContentHash;
    }
}
