namespace ZaldeTro.Core;

/// <summary>
/// Gates desktop control: no game running, not the console's own visible window in Cartridge mode, and no
/// native navigation surface in front.
/// </summary>
public sealed class DesktopControlGate(
    IForegroundApp foreground,
    DeviceStateSource state,
    NativeNavigationSurfaces native,
    IAppModeSwitcher mode)
{
    public bool Allowed() => Refusal() == null;

    /// <summary>Why not, or null.</summary>
    public string Refusal()
    {
        if (state.Current.CurrentGameId != null) return "a game is running";

        ForegroundWindow front = foreground.Window();
        if (front.IsNone) return null;
        if (mode.Mode == AppMode.Cartridge && front.Visible
            && front.App.Equals(AppInfo.ProcessName, System.StringComparison.OrdinalIgnoreCase)) return "Cartridge is visible";
        return native.Handles(front) ? "native surface " + front.App + " / " + front.Class : null;
    }
}
