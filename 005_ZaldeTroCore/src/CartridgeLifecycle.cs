using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The session around the console app: the display layout and the television, together.
/// </summary>
public sealed class CartridgeLifecycle(CartridgeLayout layout, TelevisionSwitch television)
{
    /// <summary>Applies the layout for opening or closing and switches the television; true when
    /// the layout changed, so the window is shown again on it.</summary>
    public async Task<bool> SwitchAsync(bool on, string? displayId, CancellationToken ct = default)
    {
        var changed = await layout.ApplyAsync(on, displayId, ct);
        await television.SwitchAsync(on, displayId, ct);
        return changed;
    }
}
