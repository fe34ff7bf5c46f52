using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Puts the displays where the cartridge session wants them, on opening and on closing.
/// </summary>
public sealed class CartridgeLayout(SettingsStore settings, IDisplayLayout layout)
{
    public async Task<bool> ApplyAsync(bool opening, string? displayId, CancellationToken ct)
    {
        var saved = await settings.LoadAsync(ct);
        var cartridge = displayId ?? saved.CartridgeDisplay;

        var mode = LayoutChoice.ModeOf(ChoiceFor(saved.Display, opening, cartridge));
        return await layout.ApplyAsync(mode, cartridge, opening, ct);
    }

    private string ChoiceFor(DisplaySettings display, bool opening, string? cartridge)
    {
        if (!opening) return display.OnClose;
        return layout.PcDisplayAvailable(cartridge) ? display.OnOpen : display.OnOpenWithoutPcDisplay;
    }
}
