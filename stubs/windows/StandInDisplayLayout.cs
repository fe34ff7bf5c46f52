// Stands in for: Windows' display topology (the Kit's DisplayLayout: SetDisplayConfig). Nothing on screen
// changes.
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

/// <summary>
/// Records each layout asked for. Applying reports a change when the mode differs from the last one
/// applied; Keep changes nothing. A PC display is always there.
/// </summary>
public sealed class StandInDisplayLayout : IDisplayLayout
{
    private LayoutMode? _current;

    public Recorded<LayoutRequest> Applied { get; } = new();

    public Task<bool> ApplyAsync(LayoutMode mode, string cartridgeDisplayId, bool opening, CancellationToken ct)
    {
        Applied.Add(new LayoutRequest(mode, cartridgeDisplayId, opening));
        if (mode == LayoutMode.Keep || mode == _current) return Task.FromResult(false);
        _current = mode;
        return Task.FromResult(true);
    }

    public bool PcDisplayAvailable(string cartridgeDisplayId) => true;
}

public sealed record LayoutRequest(LayoutMode Mode, string? CartridgeDisplayId, bool Opening);
