using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Brings this machine up to date from its group: works out what's missing from the
/// plan, then asks the network for each missing version. A call that arrives while a
/// run is going defers to it instead of starting a second (see <see cref="_again"/>).
///
/// Status ordering (see <see cref="SaveDownloadStatus"/>): Set(Running = true) happens before
/// the first plan/fetch await and Set(Running = false) in the finally, on every path out —
/// so readers never see an idle status between two rounds of one run. A request that comes as
/// a run lets go has the holder start the next run.
/// </summary>
public sealed class SaveDownloader(DownloadPlanner planner, VersionFetcher fetcher, SaveDownloadStatus status, SaveWorkFolder work)
{
    // try/finally-cleared by TryRunAsync; the flag is the deferral signal, not exclusion.
    private readonly OneAtATime _one = new();
    private volatile bool _again;

    /// <summary>Top up this machine, or ask the running round for another pass.</summary>
    public async Task RunAsync(CancellationToken ct)
    {
        _again = true;
        while (_again && await _one.TryRunAsync(() => RunRoundsAsync(ct)))
        {
        }
    }

    /// <summary>Loop while deferred runs kept arriving; the finally resets the status on every path out.</summary>
    private async Task RunRoundsAsync(CancellationToken ct)
    {
        try
        {
            do
            {
                _again = false;
                await RunOnceAsync(ct);
            }
            while (_again);
        }
        finally
        {
            status.Set(status.Current with { Running = false });
        }
    }

    /// <summary>One plan → fetch-each-missing → report pass; unreachable holders are the waiting count.</summary>
    private async Task RunOnceAsync(CancellationToken ct)
    {
        status.Set(status.Current with { Running = true });
        var plan = await planner.PlanAsync(ct);
        var got = new HashSet<string>(plan.KeptGames);
        var waiting = plan.Unreachable;
        var done = 0;

        status.Set(new DownloadSnapshot(true, plan.Missing.Count, 0, got.Count, waiting));
        foreach (var item in plan.Missing)
        {
            if (await DownloadAsync(item, ct)) got.Add(item.GameId); else waiting++;
            status.Set(new DownloadSnapshot(true, plan.Missing.Count, ++done, got.Count, waiting));
        }
    }

    /// <summary>True once the version's files are here; false if the fetch failed or the staged copy is broken.</summary>
    private async Task<bool> DownloadAsync(DownloadItem item, CancellationToken ct)
    {
        var fetched = (await NetworkBudget.RunAsync(NetworkBudget.Download, ct,
            token => fetcher.FetchSharedAsync(item.Account, item.PlaythroughId, item.Version, token)))?.Value;
        if (fetched is null) return false;
        if (fetched.IsLocal) return true;

        // Not a real save, and holding onto it would mask the real one: taking it again helps nobody.
        work.Remove(fetched.Path);
        return false;
    }
}
