// Stands in for: sleep, restart and shut down (Core's WindowsPowerActions: powrprof and shutdown.exe).
// Never powers the machine off.
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

/// <summary>Records each request and answers that it was carried out.</summary>
public sealed class StandInPowerActions : IPowerActions
{
    public Recorded<PowerAction> Requested { get; } = new();

    public Task<bool> RunAsync(PowerAction action, CancellationToken ct)
    {
        Requested.Add(action);
        return Task.FromResult(true);
    }
}
