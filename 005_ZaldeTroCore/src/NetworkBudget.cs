using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>Time limits for network operations.</summary>
public static class NetworkBudget
{
    /// <summary>
    /// Puts a deadline on work and leaves the caller's own cancellation alone.
    ///
    /// A caller's cancellation still throws. Only running out of time is turned into an answer: the
    /// default value.
    /// </summary>
    public static async Task<T> RunAsync<T>(
        TimeSpan limit, CancellationToken ct, Func<CancellationToken, Task<T>> work)
    {
        using var budget = CancellationTokenSource.CreateLinkedTokenSource(ct);
        budget.CancelAfter(limit);
        try
        {
            return await work(budget.Token);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Out of time, not cancelled, and the two look the same from inside the underlying call.
            return default!;
        }
    }

    /// <summary>Short, so going offline while a game starts cannot hold it up.</summary>
    public static readonly TimeSpan Launch = TimeSpan.FromSeconds(3);

    public static readonly TimeSpan Lookup = TimeSpan.FromSeconds(5);

    /// <summary>Longer than the others: it is a download.</summary>
    public static readonly TimeSpan Download = TimeSpan.FromSeconds(60);
}
