/*
 * Wraps the server's household endpoints: the overview, a playthrough's version list, downloading
 * a save, and copying a playthrough under a new name. JSON calls go through the account API and
 * downloads go through the hub save download helper.
 */
using System.Net.Http.Json;
using System.Text.Json;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed class HouseholdClient : IHouseholdClient
{
    private AccountApi api;

    private HubSaveDownload download;

    public HouseholdClient(AccountApi api, HubSaveDownload download)
    {
        this.api = api;
        this.download = download;
    }

    public Task<ApiResult<Household>> OverviewAsync(Account account, CancellationToken ct) =>
        api.GetAsync<Household>(account, "/api/household", ct);

    public Task<ApiResult<PlaythroughVersion[]>> VersionsAsync(Account account, Guid playthroughId, CancellationToken ct) =>
        api.GetAsync<PlaythroughVersion[]>(account, HubProtocol.HouseholdVersionsRoute(playthroughId), ct);

    /// <summary>
    /// A given revision fetches that exact version; a null revision fetches the latest one.
    /// </summary>
    public Task<ApiResult<DownloadedSave>> DownloadAsync(Account account, Guid playthroughId, int? revision, CancellationToken ct) =>
        download.RunAsync(account, revision is { } r ? HubProtocol.HouseholdVersionRoute(playthroughId, r) : HubProtocol.HouseholdLatestRoute(playthroughId), ct);

    /// <summary>
    /// The copy goes through the account API's slow POST, with the new name in the request body.
    /// </summary>
    public Task<ApiResult<PlaythroughInfo>> CopyAsync(Account account, Guid playthroughId, string name, CancellationToken ct) =>
        api.PostSlowAsync<PlaythroughInfo>(account, HubProtocol.HouseholdCopyRoute(playthroughId), new CopyPlaythroughRequest(name), ct);
}
