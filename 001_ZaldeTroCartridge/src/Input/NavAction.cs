/*
 * Enumerates the directional moves, accept, back and menu commands, and individual gamepad buttons
 * as navigation input values.
 */
namespace ZaldeTro.Cartridge.Input;

public enum NavAction
{
    Up,
    Down,
    Left,
    Right,
    Accept,
    Back,
    Menu,
    ButtonX,
    ButtonY,
    ButtonLb,
    ButtonRb,
    ButtonLt,
    ButtonRt,
    DpadUp,
    DpadDown,
}
