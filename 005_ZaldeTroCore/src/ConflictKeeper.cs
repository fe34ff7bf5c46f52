using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Keeps divergent local progress as a branch.
///
/// When the server has moved on, what you did meanwhile is not discarded: it becomes a
/// playthrough of its own, named for the machine and the date, and that one becomes the
/// current one here. A notice says it happened, by name, so nothing disappears silently.
/// </summary>
public sealed class ConflictKeeper
{
    private readonly IPlaythroughClient client;
    private readonly SyncStateStore store;

    public ConflictKeeper(IPlaythroughClient client, SyncStateStore store)
    {
        this.client = client;
        this.store = store;
    }

    /// <summary>
    /// Creates the branch from the queued file, records it, and marks it current here.
    /// </summary>
    public async Task<SendResult> KeepBothAsync(
        Account account, PendingUpload item, CancellationToken ct)
    {
        var id = item.BranchId ?? await ChooseIdAsync(account.ProfileId, item, ct);

        // No sibling names are passed to avoid.
        var name = BranchNamer.Build(
            item.PlaythroughName, account.DeviceName, item.At.ToLocalTime(),
            Array.Empty<string>());

        // The hub answers with the playthrough and its latest version in one reply.
        var outcome = await client.CreateBranchAsync(
            account, item.GameId,
            new BranchUpload(
                id, name, item.PlaythroughId, item.BaseRevision, item.ZipPath, item.Sha256,
                item.ContentHash, true),
            ct);

        var info = outcome.Value;
        if (info is null)
        {
            return SendResult.Failed(outcome.Status);
        }

        // Recorded against the new playthrough's own revision.
        var revision = info.Latest?.Revision ?? 1;
        await store.RecordAsync(account.ProfileId, item.SavedAs(info.Id, revision), ct);

        await store.UpdateAsync(account.ProfileId, state =>
        {
            state.Current[item.GameId] = new CurrentPlaythrough(info.Id, info.Name);
            state.BranchNotices[item.GameId] = new BranchNotice(
                item.PlaythroughId ?? Guid.Empty, item.PlaythroughName,
                info.Id, info.Name, item.At);
        }, ct);

        return new SendResult(SendStatus.KeptBoth, info.Id, revision, info.Name);
    }

    /// <summary>
    /// The branch id is written into the queue before the create is attempted, so a retry
    /// uses the same id instead of making a second branch.
    /// </summary>
    private async Task<Guid> ChooseIdAsync(
        string profileId, PendingUpload item, CancellationToken ct)
    {
        var id = Guid.NewGuid();
        await store.UpdateAsync(profileId, state =>
        {
            // Matches the queue by file: by the time this runs the index may have moved.
            int index = state.Uploads.FindIndex(u => u.ZipPath == item.ZipPath);
            if (index >= 0)
            {
                state.Uploads[index] = state.Uploads[index] with { BranchId = id };
            }
        }, ct);
        return id;
    }
}
