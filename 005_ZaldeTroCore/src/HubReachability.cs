using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Whether a host can be reached at all, asked with nobody signed in.
/// </summary>
public sealed class HubReachability : IHubReachability
{
    /// <summary>A host that does not answer within this counts as unreachable.</summary>
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(3);
    private readonly HubApi api;

    public HubReachability(HubApi api)
    {
        this.api = api;
    }

    public async Task<bool> IsReachableAsync(string serverUrl, CancellationToken ct)
        => (await api.GetAsync<PingResponse>(serverUrl + "/api/server/ping", timeout: Timeout, ct: ct)).IsOk;
}
