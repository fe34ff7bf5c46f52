/*
 * Returns a file path for one playthrough version, reusing a copy already kept by VersionStore
 * when one matches its playthrough, revision and SHA-256, and otherwise downloading it and handing
 * the download to VersionStore to keep. The two public methods differ only in the download they
 * pass to the private FetchAsync: the account's own playthrough client, or the household client
 * for multiplayer.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// One version's save file, read zones first. Multiplayer downloads from the household instead
/// of the account, so both reads come together here rather than in each caller.
/// </summary>
public record FetchedVersion(string Path, bool IsLocal);

public sealed class VersionFetcher(
    IPlaythroughClient client,
    IHouseholdClient household,
    VersionStore versions)
{
    public const string DownloadFailed = "The save could not be downloaded.";

    public Task<ApiResult<FetchedVersion>> FetchAsync(
        Account account, Guid playthroughId, PlaythroughVersion version, CancellationToken ct) =>
        FetchAsync(playthroughId, version,
            () => client.DownloadAsync(account, playthroughId, version.Revision, ct), ct);

    public Task<ApiResult<FetchedVersion>> FetchSharedAsync(
        Account account, Guid playthroughId, PlaythroughVersion version, CancellationToken ct) =>
        FetchAsync(playthroughId, version,
            () => household.DownloadAsync(account, playthroughId, version.Revision, ct), ct);

    /// <summary>
    /// The download is a delegate so that it runs only when no kept copy matches the key; a kept
    /// copy is returned with IsLocal true and no network call.
    /// </summary>
    private async Task<ApiResult<FetchedVersion>> FetchAsync(
        Guid playthroughId, PlaythroughVersion version,
        Func<Task<ApiResult<DownloadedSave>>> download, CancellationToken ct)
    {
        var key = new VersionKey(playthroughId, version.Revision, version.Sha256);
        var local = await versions.FindAsync(key, ct);
        if (local is not null) return ApiResult<FetchedVersion>.Ok(new FetchedVersion(local, true));

        var result = await download();
        if (result.Value is not { } saved)
            return ApiResult<FetchedVersion>.Fail(result.ProblemOr(DownloadFailed), result.Status);

        var stored = await versions.StoreAsync(key, saved.Path, ct);
        // When StoreAsync returns null, the downloaded path is still returned, with IsLocal false,
        // so the caller gets a usable file even though nothing was kept.
        return ApiResult<FetchedVersion>.Ok(
            stored is null ? new FetchedVersion(saved.Path, false) : new FetchedVersion(stored, true));
    }
}
