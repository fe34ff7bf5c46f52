/*
 * Maps navigation actions to on-screen keyboard buttons. ButtonOf returns null for actions without
 * an entry, such as Back, DpadUp and DpadDown. Menu maps to the same button as ButtonRt, so on the
 * keyboard both behave alike.
 */
namespace ZaldeTro.Cartridge.Input
{
  using ZaldeTro.Ui;
  using System.Collections.Generic;

  public static class KeyboardPads
  {
    private static readonly Dictionary<NavAction, KeyboardButton> Buttons = new Dictionary<NavAction, KeyboardButton>
    {
      [NavAction.Up] = KeyboardButton.Up,
      [NavAction.Down] = KeyboardButton.Down,
      [NavAction.Left] = KeyboardButton.Left,
      [NavAction.Right] = KeyboardButton.Right,
      [NavAction.Accept] = KeyboardButton.Accept,
      [NavAction.ButtonX] = KeyboardButton.ButtonX,
      [NavAction.ButtonY] = KeyboardButton.ButtonY,
      [NavAction.ButtonLb] = KeyboardButton.ButtonLb,
      [NavAction.ButtonRb] = KeyboardButton.ButtonRb,
      [NavAction.ButtonLt] = KeyboardButton.ButtonLt,
      [NavAction.ButtonRt] = KeyboardButton.ButtonRt,
      [NavAction.Menu] = KeyboardButton.ButtonRt,
    };

    public static KeyboardButton? ButtonOf(NavAction action) => Buttons.TryGetValue(action, out KeyboardButton button) ? button : null;
  }
}
