using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Sends one queued bundle to the hub and records the result.
///
/// It uses <see cref="IPlaythroughClient"/>, so the device's identity comes from the
/// <see cref="Account"/> it is given and is never named in the call.
/// </summary>
public sealed class SaveSender
{
    private readonly IPlaythroughClient client;
    private readonly ConflictResolver resolver;
    private readonly CurrentPlaythroughs current;
    private readonly SyncStateStore store;

    public SaveSender(
        IPlaythroughClient client,
        ConflictResolver resolver,
        CurrentPlaythroughs current,
        SyncStateStore store)
    {
        this.store = store;
        this.resolver = resolver;
        this.client = client;
        this.current = current;
    }

    /// <summary>Uploads the bundle of <paramref name="item"/> to the playthrough it names, otherwise
    /// to the account's current playthrough for the game. A conflict is handed to the resolver.</summary>
    public async Task<SendResult> SendAsync(Account account, PendingUpload item, CancellationToken ct)
    {
        var target = await TargetAsync(account, item, ct);
        if (target is null)
        {
            return new SendResult(SendStatus.Offline, null, 0);
        }

        var result = await client.UploadAsync(account, target.Id,
            new SaveUpload(item.BaseRevision, item.ZipPath, item.Sha256,
                null, item.ContentHash), ct);
        if (result.Value is { } pushed)
        {
            // Record the upload at once, so a restart cannot leave uploaded work looking unsent.
            await store.RecordAsync(account.ProfileId, item.SavedAs(target.Id, pushed.Revision), ct);
            return new SendResult(SendStatus.Uploaded, target.Id, pushed.Revision);
        }
        if (result.Status == 409)
        {
            return await resolver.ResolveAsync(account,
                item with { PlaythroughId = target.Id, PlaythroughName = target.Name }, ct);
        }
        return SendResult.Failed(result.Status);
    }

    /// <summary>
    /// The playthrough this upload goes to: the one its playthrough handle names, or, when the
    /// handle is empty, the current playthrough for the game. Returns null when there is none.
    /// </summary>
    private async Task<CurrentPlaythrough?> TargetAsync(Account account, PendingUpload item, CancellationToken ct)
    {
        if (item.PlaythroughId is { } id)
        {
            return new CurrentPlaythrough(id, item.PlaythroughName);
        }
        var listing = await current.EnsureAsync(account, item.GameId, ct);
        return listing is null ? null : new CurrentPlaythrough(listing.Id, listing.Name);
    }
}
