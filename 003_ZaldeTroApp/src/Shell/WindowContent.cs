/*
 * Switches the shell window between the Kit and Cartridge views, updating Current, the window icon
 * and Changed subscribers on each switch. Entering cartridge records the Kit window's position and
 * size. Leaving it restores the Normal state, full decorations and those bounds. Each view is
 * built on its first display through its Lazy wrapper.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using ZaldeTro.Cartridge;
using ZaldeTro.Core;
using ZaldeTro.Kit;

namespace ZaldeTro.App.Shell;

// The active mode and its icon.
public sealed class WindowContent
{
    private readonly ShellWindow _window;
    private readonly Lazy<KitView> _kit;
    private readonly Lazy<CartridgeView> _cartridge;
    private readonly ModeIcons _icons;

    // Where the Kit window sat when cartridge was entered.
    private (PixelPoint Position, Size Size)? _kitBounds;

    public WindowContent(ShellWindow window, Lazy<KitView> kit, Lazy<CartridgeView> cartridge, ModeIcons icons)
    {
        _window = window;
        _kit = kit;
        _cartridge = cartridge;
        _icons = icons;
    }

    public AppMode Current { get; private set; } = AppMode.Kit;

    public event Action<AppMode>? Changed;

    public void ShowKit()
    {
        if (Current == AppMode.Cartridge) RestoreKit();
        Set(AppMode.Kit, _kit.Value);
    }

    public void ShowCartridge()
    {
        // Bounds are captured only from a visible Kit window in Normal state. A hidden, minimized
        // or maximized window, or a repeated call while already in cartridge mode, keeps the last
        // saved bounds.
        if (Current == AppMode.Kit && _window.IsVisible && _window.WindowState == WindowState.Normal)
            _kitBounds = (_window.Position, _window.ClientSize);
        Set(AppMode.Cartridge, _cartridge.Value);
    }

    private void Set(AppMode mode, Control content)
    {
        Current = mode;
        // Set also runs when the mode is unchanged, such as ShowKit while in Kit. The content is
        // then left alone, but the icon and Changed still refresh.
        if (_window.Content != content) _window.Content = content;
        _window.Icon = _icons.For(mode);
        Changed?.Invoke(mode);
    }

    // Give the Kit chrome and whatever size the user left it at back.
    private void RestoreKit()
    {
        // State and decorations are restored before the bounds. If cartridge was entered while the
        // window was hidden, no bounds exist, so only the chrome comes back.
        _window.WindowState = WindowState.Normal;
        _window.WindowDecorations = WindowDecorations.Full;
        if (_kitBounds is not { } bounds) return;
        (_window.Width, _window.Height) = (bounds.Size.Width, bounds.Size.Height);
        _window.Position = bounds.Position;
    }
}
