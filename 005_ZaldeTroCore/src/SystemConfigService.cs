using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Reads and writes the deployment's system configuration and tests the Home Assistant and
/// MQTT connections, plus the server-wide unlink of OAuth links. All calls go through an
/// admin account.
/// </summary>
public sealed class SystemConfigService
{
    private AccountApi _api;

    public SystemConfigService(AccountApi api) => _api = api;

    public Task<ApiResult<SystemConfig>> GetAsync(Account admin, CancellationToken ct) =>
        _api.GetAsync<SystemConfig>(admin, "/api/system-config", ct);

    public Task<ApiResult<SystemConfig>> SaveAsync(Account admin, SystemConfig config, CancellationToken ct) =>
        _api.PutAsync<SystemConfig>(admin, "/api/system-config", config, ct);

    public Task<ApiResult<ConnectionTestResult>> TestHomeAssistantAsync(Account admin, HomeAssistantConfig config, CancellationToken ct) =>
        _api.PostAsync<ConnectionTestResult>(admin, "/api/admin/home-assistant/test", config, ct);

    public Task<ApiResult<HomeAssistantChoices>> HomeAssistantChoicesAsync(Account admin, HomeAssistantConfig config, CancellationToken ct) =>
        _api.PostAsync<HomeAssistantChoices>(admin, "/api/admin/home-assistant/choices", config, ct);

    public Task<ApiResult<ConnectionTestResult>> TestMqttAsync(Account admin, MqttConfig config, CancellationToken ct) =>
        _api.PostAsync<ConnectionTestResult>(admin, "/api/admin/mqtt/test", config, ct);

    /// <summary>
    /// Removes every OAuth link on the server and returns how many were unlinked.
    /// </summary>
    public async Task<ApiResult<int>> UnlinkAllOauthAsync(Account admin, CancellationToken ct)
    {
        var result = await _api.PostAsync<UnlinkCount>(admin, "/api/admin/oauth/unlink-all", null, ct);

        return result.Value is { } count
            ? ApiResult<int>.Ok(count.Count)
            : ApiResult<int>.Fail(result.Problem);
    }

    private record UnlinkCount(int Count);
}
