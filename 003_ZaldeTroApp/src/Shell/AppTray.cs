/*
 * Builds the tray icon and its menu. Open and a click on the icon both show the main window
 * through the presenter, Open Cartridge enters cartridge mode, and Exit runs the callback supplied
 * by the caller. The icon starts from WindowContent's current mode.
 */
using Avalonia.Controls;
using ZaldeTro.Core;

namespace ZaldeTro.App.Shell;

public sealed class AppTray
{
    private readonly WindowPresenter _presenter;
    private readonly IAppModeSwitcher _mode;
    private readonly WindowContent _modes;
    private readonly ModeIcons _icons;

    public AppTray(WindowPresenter presenter, IAppModeSwitcher mode, WindowContent modes, ModeIcons icons)
    {
        _presenter = presenter;
        _mode = mode;
        _modes = modes;
        _icons = icons;
    }

    public TrayIcon Create(string name, Action exit)
    {
        var open = new NativeMenuItem($"Open {name}");
        open.Click += (_, _) => _presenter.Show();

        var cartridge = new NativeMenuItem("Open Cartridge");
        cartridge.Click += async (_, _) => await _mode.EnterCartridgeAsync();

        var quit = new NativeMenuItem("Exit");
        quit.Click += (_, _) => exit();

        var tray = new TrayIcon
        {
            Icon = _icons.For(_modes.Current),
            ToolTipText = name,
            IsVisible = true,
            Menu = new NativeMenu { Items = { open, cartridge, new NativeMenuItemSeparator(), quit } }
        };
        tray.Clicked += (_, _) => _presenter.Show();
        // This keeps the tray icon matching the window icon, because WindowContent.Set raises
        // Changed on every mode switch.
        _modes.Changed += current => tray.Icon = _icons.For(current);
        return tray;
    }
}
