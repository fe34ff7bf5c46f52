using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Switches the main window between Cartridge mode and the Kit, one change at a time, and
/// reports whether Cartridge is open in the device state.
/// </summary>
public sealed class AppModeSwitcher : IAppModeSwitcher
{
    private IMainWindowHost _window;
    private CartridgeSession _session;
    private CartridgeLifecycle _lifecycle;
    private DeviceStateSource _state;
    private readonly OneAtATime _busy = new();

    private bool _kitWasShown;

    public AppModeSwitcher(
        IMainWindowHost host, CartridgeSession session, CartridgeLifecycle lifecycle,
        DeviceStateSource state)
    {
        _window = host;
        _session = session;
        _lifecycle = lifecycle;
        _state = state;
    }

    public AppMode Mode { get; private set; }

    public Task EnterCartridgeAsync(LocalDisplay? on = null) => _busy.RunAsync(() => EnterAsync(on));

    /// <summary>
    /// Shows Cartridge at once, remembers whether the Kit was showing, then switches the display
    /// and shows Cartridge again on the chosen display when that succeeds.
    /// </summary>
    private async Task EnterAsync(LocalDisplay? on)
    {
        var display = await _session.ChooseAsync(on);

        if (Mode == AppMode.Cartridge)
        {
            _window.ShowCartridge(display?.DeviceName);
            return;
        }

        _kitWasShown = _window.IsShown;
        Mode = AppMode.Cartridge;

        _window.ShowCartridge(display?.DeviceName);
        _state.Set(_state.Current with { CartridgeOpen = true });

        if (await _lifecycle.SwitchAsync(on: true, _session.RequestedDisplayId))
            _window.ShowCartridge(display?.DeviceName);
    }

    public Task LeaveCartridgeAsync() => LeaveAsync(showKit: false);
    public Task OpenKitAsync() => LeaveAsync(showKit: true);

    private Task LeaveAsync(bool showKit) => _busy.RunAsync(() => LeaveNowAsync(showKit));

    private async Task LeaveNowAsync(bool showKit)
    {
        if (Mode == AppMode.Kit)
        {
            if (showKit) _window.ShowKit();
            return;
        }

        Mode = AppMode.Kit;

        if (showKit || _kitWasShown)
            _window.ShowKit();
        else
            _window.HideToTray();

        _state.Set(_state.Current with { CartridgeOpen = false });

        await _lifecycle.SwitchAsync(on: false, _session.RequestedDisplayId);
        _session.Forget();
    }
}
