/*
 * Fetches one version through VersionFetcher and unpacks it into the local game folder with
 * SaveZipRestorer. When the restorer reports a content hash, it records in SyncStateStore that
 * this profile's game folder now holds that playthrough at that revision.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Puts one version's files back into the local game folder.</summary>
public sealed class VersionToLocalRestorer(VersionFetcher fetcher, SaveZipRestorer restorer, SyncStateStore store)
{
    public async Task<RestoreResult> RestoreAsync(
        SaveContext context, Guid playthroughId, PlaythroughVersion version, CancellationToken ct)
    {
        var fetched = await fetcher.FetchAsync(context.Account, playthroughId, version, ct);
        if (fetched.Value is not { } saved)
            return RestoreResult.Fail(fetched.ProblemOr(VersionFetcher.DownloadFailed));

        var result = await restorer.RestoreAsync(context, saved.Path, version.Sha256, ct);
        // Recording also removes any other profile's claim on this game.
        if (result.ContentHash is { } restored)
            await store.RecordAsync(context.ProfileId,
                LocalSave.Of(context.Game.Id, playthroughId, version.Revision, restored), ct);
        return result;
    }
}
