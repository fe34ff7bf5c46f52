using Avalonia.Controls;
using Avalonia.Threading;
using ZaldeTro.Core;
using ZaldeTro.Kit.Shell;
using ZaldeTro.Ui;

namespace ZaldeTro.App.Shell;

// Presents the main window - shown and focused - and arbitrates its close.
public sealed class WindowPresenter
{
    private readonly WindowHandle _handle;
    private readonly PcSettingsApplier _applier;
    private readonly KitWindowRequests _requests;
    private readonly IAppModeSwitcher _mode;

    public WindowPresenter(WindowHandle handle, PcSettingsApplier applier, KitWindowRequests requests,
        IAppModeSwitcher mode)
    {
        _handle = handle;
        _applier = applier;
        _requests = requests;
        _mode = mode;
    }

    public void Attach()
    {
        if (_handle.Window is { } window) window.Closing += OnClosing;
        _requests.Requested += () => Dispatcher.UIThread.Post(Show);
    }

    public void Show()
    {
        if (_mode.Mode == AppMode.Cartridge) _ = _mode.EnterCartridgeAsync();
        else _ = _mode.OpenKitAsync();
    }

    // A user close in cartridge mode leaves the cartridge; in Kit mode it hides
    // the window when the app is set to run in the background.
    private void OnClosing(object? sender, WindowClosingEventArgs e)
    {
        if (e.CloseReason != WindowCloseReason.WindowClosing) return;
        if (_mode.Mode == AppMode.Cartridge) { e.Cancel = true; _ = _mode.LeaveCartridgeAsync(); return; }
        if (!_applier.RunInBackground) return;
        e.Cancel = true;
        (sender as Window)?.Hide();
    }
}
