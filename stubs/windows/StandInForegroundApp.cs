// Stands in for: the foreground window as Windows reports it (the Kit's ForegroundApp: GetForegroundWindow).
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

/// <summary>Reports <see cref="Current"/>: no window unless one is set.</summary>
public sealed class StandInForegroundApp : IForegroundApp
{
    public ForegroundWindow Current { get; set; } = ForegroundWindow.None;

    public ForegroundWindow Window() => Current;
}
