using System.Linq;

namespace ZaldeTro.Core;

/// <summary>Desktop keyboard taps expressed through the host's input abstraction.</summary>
public sealed class DesktopKeys(IDesktopInput input)
{
    // Virtual-key values, named rather than scattered as numbers.
    public const ushort Backspace = 0x08, Tab = 0x09, Enter = 0x0D, Shift = 0x10, Control = 0x11, Alt = 0x12,
        Escape = 0x1B, Left = 0x25, Up = 0x26, Right = 0x27, Down = 0x28, Windows = 0x5B;

    public static ushort Of(ControllerDirection direction) => direction switch
    {
        ControllerDirection.Up => Up,
        ControllerDirection.Down => Down,
        ControllerDirection.Left => Left,
        ControllerDirection.Right => Right,
        _ => 0
    };

    /// <summary>Press a key with held modifiers, then release it and the modifiers again.</summary>
    public void Tap(ushort key, params ushort[] modifiers)
    {
        foreach (var modifier in modifiers) input.Key(modifier, true);
        input.Key(key, true);
        input.Key(key, false);
        foreach (var modifier in modifiers.Reverse()) input.Key(modifier, false);
    }
}
