using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Finds the server behind whatever was typed into the window:
/// "192.168.10.102:2284", "192.168.10.102:2284/api", or a full URL. When the server's
/// well-known file names an http or https API endpoint, that endpoint decides the base address;
/// otherwise the typed address is used.
/// </summary>
public sealed class ServerDiscovery
{
    private static readonly TimeSpan PingTimeout = TimeSpan.FromSeconds(5);

    private HubApi _api;

    public ServerDiscovery(HubApi api) => _api = api;

    public async Task<ApiResult<ServerInfo>> ResolveAsync(string input, CancellationToken ct)
    {
        var typed = ServerAddress.Normalize(input);

        if (typed is null)
            return ApiResult<ServerInfo>.Fail("Enter a valid server URL, for example http://192.168.10.102:2284.");

        var address = await FindBaseAsync(ServerAddress.WithoutApi(typed), ct);

        var ping = await _api.GetAsync<PingResponse>($"{address}/api/server/ping", timeout: PingTimeout, ct: ct);

        if (!ping.IsOk)
            return ApiResult<ServerInfo>.Fail(ping.Problem);

        var features = await _api.GetAsync<ServerFeatures>($"{address}/api/server/features", ct: ct);

        if (!features.IsOk || features.Value is null)
            return ApiResult<ServerInfo>.Fail(features.Problem);

        var config = await _api.GetAsync<ServerConfig>($"{address}/api/server/config", ct: ct);

        if (!config.IsOk || config.Value is null)
            return ApiResult<ServerInfo>.Fail(config.Problem);

        return ApiResult<ServerInfo>.Ok(new ServerInfo(address, features.Value, config.Value));
    }

    private async Task<string> FindBaseAsync(string address, CancellationToken ct)
    {
        var known = await _api.GetAsync<WellKnownInfo>(
            $"{address}/.well-known/zaldetro", timeout: PingTimeout, ct: ct);

        var endpoint = known.Value?.Api.Endpoint;

        if (endpoint is not null && Uri.TryCreate(endpoint, UriKind.Absolute, out var uri)
            && uri.Scheme is "http" or "https")
        {
            return ServerAddress.WithoutApi(uri.GetLeftPart(UriPartial.Path));
        }

        return address;
    }
}
