namespace ZaldeTro.Ui;

/// <summary>Which button-glyph art to draw: the Xbox or the Nintendo face layout.</summary>
public enum InputFamily { Xbox, Nintendo }

/// <summary>The pad buttons the on-screen keyboard understands.</summary>
public enum KeyboardButton { Up, Down, Left, Right, Accept, ButtonX, ButtonY, ButtonLb, ButtonRb, ButtonLt, ButtonRt }

/// <summary>The digit each pad input types on the PIN pad: face buttons 1-3, bumpers 4-5,
/// triggers 6-7, d-pad 8-9, the menu button 0.</summary>
public static class PinPad
{
    static readonly string[] Inputs = ["desktop", "accept", "west", "north", "l1", "r1", "l2", "r2", "up", "down"];

    public static char? DigitFor(string name) =>
        Array.IndexOf(Inputs, name) is var digit and >= 0 ? (char)('0' + digit) : null;

    /// <summary>The pad legend: each digit with the glyph of the button that types it.</summary>
    public static string Legend(InputFamily family) =>
        string.Join("   ", Enumerable.Range(1, 10).Select(i => $"{PadGlyphs.Of(Inputs[i % 10], family)} {i % 10}"));
}

/// <summary>The printed name of a pad input (see <see cref="KeyboardHint"/>) on either family's pad.
/// Positional: <c>accept</c> is the bottom face button, <c>back</c> the right one.</summary>
public static class PadGlyphs
{
    public static string Of(string input, InputFamily family) => (input, family) switch
    {
        ("accept", InputFamily.Nintendo) => "B",
        ("back", InputFamily.Nintendo) => "A",
        ("west", InputFamily.Nintendo) => "Y",
        ("north", InputFamily.Nintendo) => "X",
        ("l1", InputFamily.Nintendo) => "L",
        ("r1", InputFamily.Nintendo) => "R",
        ("l2", InputFamily.Nintendo) => "ZL",
        ("r2", InputFamily.Nintendo) => "ZR",
        ("desktop", InputFamily.Nintendo) => "+",
        ("accept", _) => "A",
        ("back", _) => "B",
        ("west", _) => "X",
        ("north", _) => "Y",
        ("l1", _) => "LB",
        ("r1", _) => "RB",
        ("l2", _) => "LT",
        ("r2", _) => "RT",
        ("desktop", _) => "Menu",
        ("up", _) => "Up",
        ("down", _) => "Down",
        _ => input,
    };
}
