/*
 * Controls the cartridge's own window through a handle that may not hold a window yet. Minimize
 * sets it minimized, Restore shows it again only while the app is in cartridge mode, and Present
 * shows it on a chosen display in the saved window mode. The display id is kept between calls, so
 * a null argument reuses the last chosen display.
 */
using ZaldeTro.Core;
using ZaldeTro.Ui;

namespace ZaldeTro.Cartridge.Services;

/// <summary>The cartridge's <see cref="IWindowController"/>: minimizes and restores
/// its own window, and places it on a chosen display.</summary>
public sealed class WindowController : IWindowController
{
    private readonly WindowHandle _handle;
    private readonly SettingsStore _settings;
    private readonly Lazy<IAppModeSwitcher> _mode;
    private string? _displayId;

    public WindowController(WindowHandle handle, SettingsStore settings, Lazy<IAppModeSwitcher> mode)
    {
        _handle = handle;
        _settings = settings;
        _mode = mode;
    }

    public void Minimize()
    {
        if (_handle.Window is { } window) window.WindowState = Avalonia.Controls.WindowState.Minimized;
    }

    public void Restore()
    {
        if (_mode.Value.Mode == AppMode.Cartridge) Present(null);
    }

    public void Present(string? displayId)
    {
        _displayId = displayId ?? _displayId;
        // The returned task is discarded, so Present returns before the settings load and the
        // window is shown.
        _ = ShowAsync();
    }

    /// <summary>Applies the saved window mode on the chosen display and brings the
    /// window forward.</summary>
    private async Task ShowAsync()
    {
        var mode = (await _settings.LoadAsync(CancellationToken.None)).Display.WindowMode;
        if (_handle.Window is not { } window) return;
        var screen = FindScreen(window);

        // The window state is set to Normal before placing the window, and Fullscreen is set again
        // only after placement.
        window.WindowState = Avalonia.Controls.WindowState.Normal;
        window.WindowDecorations = mode == WindowModes.Borderless
            ? Avalonia.Controls.WindowDecorations.None
            : Avalonia.Controls.WindowDecorations.Full;
        if (screen is not null) Place(window, screen, mode);
        if (mode == WindowModes.Fullscreen) window.WindowState = Avalonia.Controls.WindowState.FullScreen;

        window.Activate();
    }

    private static void Place(Avalonia.Controls.Window window, Avalonia.Platform.Screen screen, string mode)
    {
        if (mode == WindowModes.Windowed)
        {
            window.Width = WindowedWidth;
            window.Height = WindowedHeight;
            window.Position = screen.Bounds.Position + new Avalonia.PixelPoint(80, 80);
            return;
        }

        window.Position = screen.Bounds.Position;
        if (mode != WindowModes.Borderless) return;
        // Bounds are in physical pixels and Width and Height in scaled units, so a 3840 px wide
        // screen at scaling 2.0 gives a width of 1920.
        window.Width = screen.Bounds.Width / screen.Scaling;
        window.Height = screen.Bounds.Height / screen.Scaling;
    }

    private const double WindowedWidth = 1280;
    private const double WindowedHeight = 720;

    /// <summary>
    /// With no screen whose name matches the kept id, the primary screen is used, and null when the
    /// window reports no screens.
    /// </summary>
    private Avalonia.Platform.Screen? FindScreen(Avalonia.Controls.Window window)
        => window.Screens?.All.FirstOrDefault(s => s.DisplayName == _displayId) ?? window.Screens?.Primary;
}
