/*
 * Wires the window-level input services together. Attach gives the window to quick-menu focus
 * tracking and the keyboard view to the keyboard session, and StartInput begins gamepad polling.
 */
namespace ZaldeTro.Cartridge.Controls
{
  using Avalonia.Controls;
  using Avalonia.Input;
  using ZaldeTro.Cartridge.Input;
  using ZaldeTro.Cartridge.Keyboard;
  using ZaldeTro.Cartridge.Menu;
  using ZaldeTro.Core;
  using ZaldeTro.Ui;

  public sealed class WindowBehaviors
  {
    public WindowBehaviors(GamepadPoller poller, QuickMenuFocus menuFocus, KeyboardSession keyboard, IAppModeSwitcher mode)
    {
      _poller = poller;
      _menuFocus = menuFocus;
      _keyboard = keyboard;
      _mode = mode;
    }

    public void Attach(Window window, OnScreenKeyboard view)
    {
      _menuFocus.Attach(window);
      _keyboard.Attach(view);
    }

    public void StartInput(Window window)
    {
      // The condition is re-checked on every poll, so input is ignored whenever the app leaves
      // cartridge mode.
      _poller.Start(window, () => _mode.Mode == AppMode.Cartridge);
    }

    private readonly GamepadPoller _poller;
    private readonly QuickMenuFocus _menuFocus;
    private readonly KeyboardSession _keyboard;
    private readonly IAppModeSwitcher _mode;
  }
}
