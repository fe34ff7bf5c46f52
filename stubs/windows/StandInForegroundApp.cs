// Stands in for: the foreground window as Windows reports it (the Kit's ForegroundApp: GetForegroundWindow).
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

/// <summary>Reports <see cref="Current"/>: no window unless one is set. Counts how often it was asked.</summary>
public sealed class StandInForegroundApp : IForegroundApp
{
    private int _asked;

    public ForegroundWindow Current { get; set; } = ForegroundWindow.None;

    public int Asked => Volatile.Read(ref _asked);

    public ForegroundWindow Window()
    {
        Interlocked.Increment(ref _asked);
        return Current;
    }
}
