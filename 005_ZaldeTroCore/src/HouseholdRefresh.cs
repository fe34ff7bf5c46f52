using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>What refreshing the household found.</summary>
/// <param name="People">Everyone in the household as last read.</param>
/// <param name="Via">The account that could read each host, by the host's url.</param>
/// <param name="Unreachable">How many hosts could not be reached.</param>
public sealed record HouseholdRefresh(
    IReadOnlyList<KnownPerson> People,
    IReadOnlyDictionary<string, Account> Via,
    int Unreachable);

/// <summary>
/// Brings the household into line with what each host reports, mirroring it onto
/// this device and caching it, while a host that cannot be reached keeps who was
/// last read from it.
/// </summary>
public sealed class HouseholdRefresher
{
    /// <summary>Reading a host lasts no longer than this.</summary>
    private static readonly TimeSpan Budget = TimeSpan.FromSeconds(10);
    private readonly AccountStore accounts;
    private readonly IHouseholdClient households;
    private readonly HouseholdMirror mirror;
    private readonly HouseholdCache cache;
    private readonly OneAtATime _one = new();

    public HouseholdRefresher(AccountStore accounts, IHouseholdClient client, HouseholdMirror mirror, HouseholdCache cache)
    {
        this.accounts = accounts;
        households = client;
        this.mirror = mirror;
        this.cache = cache;
    }

    /// <summary>One at a time, since it saves the cache it reads.</summary>
    public Task<HouseholdRefresh> RefreshAsync(CancellationToken ct) => _one.RunAsync(()=>RefreshNowAsync(ct), ct);

    private async Task<HouseholdRefresh> RefreshNowAsync(CancellationToken ct)
    {
        var via = new Dictionary<string, Account>();
        var unreachable = 0;
        var accounts = await this.accounts.ListAsync(ct);
        foreach (var server in accounts.GroupBy(a => a.ServerUrl))
        {
            var host = await ReadAsync(server, ct);
            if (host is not null)
            {
                via[server.Key] = host;
            }
            else
            {
                unreachable++;
            }
        }

        return new HouseholdRefresh(await cache.ListAsync(ct), via, unreachable);
    }

    /// <summary>Reads a host with the first of its accounts that works against it, mirroring what is found.</summary>
    private async Task<Account?> ReadAsync(IGrouping<string, Account> server, CancellationToken ct)
    {
        foreach (var account in server)
        {
            var household = (await NetworkBudget.RunAsync(Budget, ct, token => households.OverviewAsync(account, token)))?.Value;
            if (household is null)
            {
                continue;
            }
            await cache.ReplaceAsync(server.Key, await mirror.MirrorAsync(server.Key, household, ct), ct);
            return account;
        }

        return null;
    }
}
