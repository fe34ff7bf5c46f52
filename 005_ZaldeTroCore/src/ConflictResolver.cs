using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Decides what to do when a queued upload meets a newer copy on the server.
/// </summary>
/// <remarks>
/// Four ways out: nothing changed here since the base, the server already has our bytes,
/// the server still has what we built on (so ours simply continues), or the server has moved
/// on and ours is kept as a branch of its own.
/// </remarks>
public sealed class ConflictResolver
{
    private readonly IPlaythroughClient client;
    private readonly ConflictKeeper keeper;
    private readonly SyncStateStore store;

    public ConflictResolver(
        IPlaythroughClient client, ConflictKeeper keeper, SyncStateStore store)
    {
        this.client = client;
        this.keeper = keeper;
        this.store = store;
    }

    /// <summary>
    /// Looks at the server's versions before sending anything, and picks one of the four ways out.
    /// </summary>
    public async Task<SendResult> ResolveAsync(Account account, PendingUpload item, CancellationToken ct)
    {
        var playthrough = item.PlaythroughId ?? Guid.Empty;
        if (Same(item.ContentHash, item.BaseContentHash))
        {
            // Nothing changed here since the base: the hub's copy stands.
            return new SendResult(SendStatus.TookHub, playthrough, 0, null);
        }

        var listed = await client.VersionsAsync(account, playthrough, ct);
        var versions = listed.Value;
        if (versions is not { Length: > 0 })
        {
            return SendResult.Failed(listed.Status);
        }

        var latest = versions.MaxBy(v => v.Revision) ?? versions[0];

        if (Same(latest.ContentHash, item.ContentHash))
        {
            // Ours is already theirs — recorded under the revision the hub knows.
            return await AlreadySyncedAsync(account, item, latest, ct);
        }

        // Theirs is exactly what this device last stood on: ours continues from their revision.
        if (Same(latest.ContentHash, item.BaseContentHash) &&
            await ContinueAsync(account, item, latest, ct) is { } replaced)
        {
            return replaced;
        }

        // Theirs has been built on since this device last saw it: ours becomes a playthrough
        // of its own, with both histories intact.
        return await keeper.KeepBothAsync(account, item, ct);
    }

    /// <summary>Already that, so nothing is sent — but the register is made true.</summary>
    private async Task<SendResult> AlreadySyncedAsync(
        Account account, PendingUpload item, PlaythroughVersion latest, CancellationToken ct)
    {
        var playthrough = item.PlaythroughId ?? Guid.Empty;
        await store.RecordAsync(
            account.ProfileId, item.SavedAs(playthrough, latest.Revision), ct);
        return new SendResult(SendStatus.AlreadySynced, playthrough, latest.Revision, null);
    }

    /// <summary>
    /// Uploads the queued file on top of the server's newest revision.
    /// </summary>
    /// <returns>
    /// <c>null</c> when the upload was refused for any reason but an unreachable server;
    /// an unreachable server goes back to the caller, and the item stays queued.
    /// </returns>
    private async Task<SendResult?> ContinueAsync(
        Account account, PendingUpload item, PlaythroughVersion latest, CancellationToken ct)
    {
        var playthrough = item.PlaythroughId ?? Guid.Empty;
        var outcome = await client.UploadAsync(
            account, playthrough,
            new SaveUpload(latest.Revision, item.ZipPath, item.Sha256, null, item.ContentHash),
            ct);
        var version = outcome.Value;
        if (version is not null)
        {
            await store.RecordAsync(
                account.ProfileId, item.SavedAs(playthrough, version.Revision), ct);
            return new SendResult(SendStatus.Uploaded, playthrough, version.Revision, null);
        }

        return outcome.Status == ApiStatus.Unreachable
            ? new SendResult(SendStatus.Offline, null, 0, null)
            : null;
    }

    // A missing hash on either side never matches.
    private static bool Same(string? a, string? b) =>
        !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}
