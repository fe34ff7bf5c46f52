using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Client side of the television endpoints.
/// </summary>
public sealed class TelevisionApi(AccountApi api)
{
    public Task<ApiResult<TelevisionStatus>> StatusAsync(Account account, CancellationToken ct) =>
        api.GetAsync<TelevisionStatus>(account, "/api/television", ct);

    /// <summary>Who picked a game on any television.</summary>
    public Task<ApiResult<TelevisionPlayers>> PlayersAsync(Account account, CancellationToken ct) =>
        api.GetAsync<TelevisionPlayers>(account, "/api/television/players", ct);

    public Task<ApiResult<TelevisionInputs>> InputsAsync(Account account, string entity, CancellationToken ct) =>
        api.GetAsync<TelevisionInputs>(account,
            "/api/television/inputs" + (entity.Length == 0 ? string.Empty : "?entity=" + Uri.EscapeDataString(entity)), ct);

    /// <summary>Power on, which can take longer than a short request allows.</summary>
    public Task<ApiResult<bool>> OnAsync(Account account, TelevisionOnRequest request, CancellationToken ct) =>
        api.PostSlowAsync<bool>(account, "/api/television/on", request, ct);

    /// <summary>Power off, optionally for one entity.</summary>
    public Task<ApiResult<bool>> OffAsync(Account account, string? entity, CancellationToken ct) =>
        api.PostSlowAsync<bool>(account, "/api/television/off",
            entity is null ? null : new TelevisionOffRequest(entity), ct);
}
