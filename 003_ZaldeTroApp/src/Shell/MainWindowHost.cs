/*
 * Implements IMainWindowHost over the shell window. Each operation first switches WindowContent's
 * mode, then shows, restores or hides the window. Cartridge placement on the named display is left
 * to IWindowController.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;

namespace ZaldeTro.App.Shell;

// Marshals callers onto the UI thread.
public sealed class MainWindowHost : IMainWindowHost
{
    private readonly ShellWindow _window;
    private readonly WindowContent _modes;
    private readonly IWindowController _placement;

    public MainWindowHost(ShellWindow window, WindowContent modes, IWindowController placement)
    {
        _window = window;
        _modes = modes;
        _placement = placement;
    }

    /// <summary>
    /// Dispatcher.UIThread.Invoke is synchronous, so the caller blocks until the UI thread has read
    /// the window's visibility.
    /// </summary>
    public bool IsShown => OnUi(() => _window.IsVisible);

    public void ShowKit()
        => OnUi(() =>
        {
            _modes.ShowKit();
            if (!_window.IsVisible) _window.Show();
            // Only Kit restores a minimized window before Activate. Cartridge mode leaves sizing
            // and position to the placement controller.
            if (_window.WindowState == WindowState.Minimized) _window.WindowState = WindowState.Normal;
            _window.Activate();
        });

    public void ShowCartridge(string displayDeviceName)
        => OnUi(() =>
        {
            _modes.ShowCartridge();
            if (!_window.IsVisible) _window.Show();
            _placement.Present(displayDeviceName);
        });

    public void HideToTray()
        => OnUi(() =>
        {
            // Switching to Kit before hiding restores the chrome and saved bounds when leaving
            // cartridge, so the window reappears as Kit.
            _modes.ShowKit();
            _window.Hide();
        });

    private static void OnUi(Action work) => Dispatcher.UIThread.Invoke(work);

    private static T OnUi<T>(Func<T> work) => Dispatcher.UIThread.Invoke(work);
}
