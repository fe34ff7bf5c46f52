/*
 * Decides what each navigation action does, in priority order. An open on-screen keyboard consumes
 * it first. Next, screens that capture digits turn mapped buttons into number keys. Otherwise
 * Back, Menu, Accept and the four directions drive navigation, the quick menu, synthetic key
 * presses and focus movement, and other actions are ignored. Escape from a physical keyboard uses
 * the same back chain, and the right stick's vertical axis goes to StickScroller.
 */
namespace ZaldeTro.Cartridge.Input
{
  using Avalonia.Controls;
  using Avalonia.Input;
  using Avalonia.Interactivity;
  using ZaldeTro.Cartridge.Keyboard;
  using ZaldeTro.Cartridge.Menu;
  using ZaldeTro.Cartridge.Navigation;
  using ZaldeTro.Core;
  using ZaldeTro.Ui;
  using System;
  using System.Threading.Tasks;

  public sealed class InputRouter
  {
    public InputRouter(Navigator navigator, QuickMenuViewModel menu, StickScroller scroller, KeyboardSession keyboard)
    {
      _navigator = navigator;
      _menu = menu;
      _scroller = scroller;
      _keyboard = keyboard;
    }

    public Task HandleAsync(NavAction action, TopLevel top)
    {
      if (_keyboard.Handle(action))
        return Task.CompletedTask;
      if (_navigator.Current?.CapturesDigits == true && PadInputs.DigitOf(action) is char digit)
      {
        // D0 to D9 are consecutive keys, so the digit's offset from '0' selects one: '7' gives D0
        // + 7 = D7.
        RaiseKey(top, Key.D0 + (digit - '0'));
        return Task.CompletedTask;
      }
      switch (action)
      {
        case NavAction.Back:
          return Back();
        case NavAction.Menu:
          _menu.Toggle();
          break;
        case NavAction.Accept:
          Accept(top);
          break;
        case NavAction.Up:
        case NavAction.Down:
        case NavAction.Left:
        case NavAction.Right:
          top.FocusManager?.TryMoveFocus(Direction(action));
          break;
      }
      return Task.CompletedTask;
    }

    public Task HandleKey(KeyEventArgs e)
    {
      // For other keys this returns null rather than a completed task and leaves the event
      // unhandled, so callers must check before awaiting.
      if (e.Key != Key.Escape)
        return null;
      e.Handled = true;
      return Back();
    }

    public void Scroll(ControllerFrame? frame, TimeSpan now, TopLevel top)
    {
      _scroller.Apply(frame is ControllerFrame pad ? pad.RightY : 0f, now, top);
    }

    private void Accept(TopLevel top)
    {
      // Accept on an editable PillTextBox opens the on-screen keyboard for it instead of sending
      // Enter.
      if (top.FocusManager?.GetFocusedElement() is PillTextBox { IsReadOnly: false } field)
      {
        _keyboard.Open(field);
        return;
      }
      RaiseKey(top, Key.Enter);
    }

    private Task Back()
    {
      // Back closes the innermost layer first: the keyboard, then the quick menu, and only then
      // does the navigator go back.
      if (_keyboard.IsOpen)
      {
        _keyboard.Close();
        return Task.CompletedTask;
      }
      if (!_menu.IsOpen)
        return _navigator.BackAsync();
      _menu.Back();
      return Task.CompletedTask;
    }

    private static NavigationDirection Direction(NavAction action) => action switch
    {
      NavAction.Up => NavigationDirection.Up,
      NavAction.Down => NavigationDirection.Down,
      NavAction.Left => NavigationDirection.Left,
      _ => NavigationDirection.Right
    };

    private static void RaiseKey(TopLevel top, Key key)
    {
      // Targets the focused element, or the top level when nothing has focus, so handlers receive
      // it like a real key press.
      IInputElement target = top.FocusManager?.GetFocusedElement() ?? top;
      target.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = key, KeyDeviceType = KeyDeviceType.Keyboard });
    }

    private readonly Navigator _navigator;
    private readonly QuickMenuViewModel _menu;
    private readonly StickScroller _scroller;
    private readonly KeyboardSession _keyboard;
  }
}
