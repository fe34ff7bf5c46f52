/*
 * Maps each playthrough operation onto one call against a hub route built by HubProtocol and
 * returns the ApiResult unchanged. Typed requests go through AccountApi with GET, POST, PUT or
 * DELETE. Save uploads and branch publishing go through HubBinaryApi, and downloads go through
 * HubSaveDownload. The class keeps no state between calls, and every method takes the account it
 * acts for.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Over-network playthrough queries: list, create, select, rename, hide, versions and save transfers.</summary>
public sealed class PlaythroughClient(AccountApi api, HubBinaryApi binary, HubSaveDownload download) : IPlaythroughClient
{
    /// <summary>
    /// Reads a game's playthroughs with a GET on the game's playthroughs route.
    /// </summary>
    public Task<ApiResult<GamePlaythroughs>> ListAsync(Account account, string gameId,
        CancellationToken ct) => api.GetAsync<GamePlaythroughs>(account, HubProtocol.GamePlaythroughsRoute(gameId), ct);

    /// <summary>
    /// Posts the request as given to the same route that ListAsync reads, and returns the created
    /// playthrough.
    /// </summary>
    public Task<ApiResult<PlaythroughInfo>> CreateAsync(Account account, string gameId,
        CreatePlaythroughRequest request, CancellationToken ct) => api.PostAsync<PlaythroughInfo>(
        account, HubProtocol.GamePlaythroughsRoute(gameId), request, ct);

    /// <summary>
    /// Sends the chosen id with PUT. The reply is the game's whole playthrough list rather than one
    /// playthrough, so the new current selection can be read from it.
    /// </summary>
    public Task<ApiResult<GamePlaythroughs>> SelectAsync(Account account, string gameId,
        Guid playthroughId, CancellationToken ct) => api.PutAsync<GamePlaythroughs>(
        account, HubProtocol.SelectPlaythroughRoute(gameId), new SelectPlaythroughRequest(playthroughId), ct);

    /// <summary>
    /// Rename and hide share the per-playthrough route and differ only by verb: here it is PUT with
    /// a RenamePlaythroughRequest.
    /// </summary>
    public Task<ApiResult<PlaythroughInfo>> RenameAsync(Account account, Guid playthroughId,
        string name, CancellationToken ct) => api.PutAsync<PlaythroughInfo>(
        account, HubProtocol.PlaythroughRoute(playthroughId), new RenamePlaythroughRequest(name), ct);

    /// <summary>
    /// Uses DELETE on the playthrough route, and the hub answers with the game's updated
    /// playthrough list.
    /// </summary>
    public Task<ApiResult<GamePlaythroughs>> HideAsync(Account account, Guid playthroughId,
        CancellationToken ct) => api.DeleteAsync<GamePlaythroughs>(
        account, HubProtocol.PlaythroughRoute(playthroughId), ct);

    /// <summary>
    /// Shares the versions route with UploadAsync: this one lists with GET, while the upload goes
    /// through HubBinaryApi.
    /// </summary>
    public Task<ApiResult<PlaythroughVersion[]>> VersionsAsync(Account account, Guid playthroughId,
        CancellationToken ct) => api.GetAsync<PlaythroughVersion[]>(
        account, HubProtocol.PlaythroughVersionsRoute(playthroughId), ct);

    /// <summary>Streams a version's save straight to a local zip. No revision means the newest.</summary>
    public Task<ApiResult<DownloadedSave>> DownloadAsync(Account account, Guid playthroughId,
        int? revision, CancellationToken ct) =>
        download.RunAsync(account, revision is { } r
            ? HubProtocol.PlaythroughVersionRoute(playthroughId, r)
            : HubProtocol.PlaythroughLatestRoute(playthroughId), ct);

    /// <summary>
    /// Sends the save to the versions route and returns the version the hub recorded.
    /// </summary>
    public Task<ApiResult<PlaythroughVersion>> UploadAsync(Account account, Guid playthroughId,
        SaveUpload upload, CancellationToken ct) => binary.UploadAsync(
        account, HubProtocol.PlaythroughVersionsRoute(playthroughId), upload, ct);

    /// <summary>
    /// Publishes a save under a new playthrough, which may land on any platform.
    /// </summary>
    public Task<ApiResult<PlaythroughInfo>> CreateBranchAsync(Account account, string gameId,
        BranchUpload branch, CancellationToken ct) => binary.UploadBranchAsync(
        account, HubProtocol.BranchRoute(gameId, branch.Id), branch, ct);

    /// <summary>
    /// Sends playtime with PUT on the play route. PlaytimeSync puts the playthrough's PlayRevision
    /// in the update and retries when the hub answers 409.
    /// </summary>
    public Task<ApiResult<PlaythroughInfo>> AddPlayAsync(Account account, Guid playthroughId,
        PlaythroughPlayUpdate update, CancellationToken ct) => api.PutAsync<PlaythroughInfo>(
        account, HubProtocol.PlaythroughPlayRoute(playthroughId), update, ct);
}
