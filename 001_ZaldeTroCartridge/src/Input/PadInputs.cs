/*
 * Gives navigation actions the names PinPad.DigitFor looks up, letting DigitOf turn a pad button
 * into a PIN digit. Actions without a name, such as the four directions and Back, yield null.
 */
namespace ZaldeTro.Cartridge.Input
{
  using ZaldeTro.Ui;
  using System.Collections.Generic;

  public static class PadInputs
  {
    public static string NameOf(NavAction action) => Names.GetValueOrDefault(action);

    public static char? DigitOf(NavAction action)
    {
      string name = NameOf(action);
      return name is null ? null : PinPad.DigitFor(name);
    }

    private static readonly Dictionary<NavAction, string> Names = new Dictionary<NavAction, string>
    {
      [NavAction.Accept] = "accept",
      [NavAction.Menu] = "desktop",
      [NavAction.ButtonX] = "west",
      [NavAction.ButtonY] = "north",
      [NavAction.ButtonLb] = "l1",
      [NavAction.ButtonRb] = "r1",
      [NavAction.ButtonLt] = "l2",
      [NavAction.ButtonRt] = "r2",
      [NavAction.DpadUp] = "up",
      [NavAction.DpadDown] = "down",
    };
  }
}
