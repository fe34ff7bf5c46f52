/*
 * Acts on launch arguments. It awaits a display listing, then enters cartridge mode only when the
 * open-cartridge argument is present, and returns true in that case so callers can skip showing
 * the window.
 */
using ZaldeTro.Core;

namespace ZaldeTro.App.Shell;

public sealed class LaunchRequests
{
    private readonly IAppModeSwitcher _mode;
    private readonly DisplayCatalog _displays;

    public LaunchRequests(IAppModeSwitcher mode, DisplayCatalog displays)
    {
        _mode = mode;
        _displays = displays;
    }

    public async Task<bool> RunAsync(IReadOnlyList<string> args)
    {
        await _displays.ListAsync(CancellationToken.None);
        if (!LaunchArguments.Has(args, LaunchArguments.OpenCartridge)) return false;
        await _mode.EnterCartridgeAsync();
        return true;
    }
}
