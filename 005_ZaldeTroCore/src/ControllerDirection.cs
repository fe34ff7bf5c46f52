/*
 * Pad directions held as ushort values, with None as zero.
 */
namespace ZaldeTro.Core;

public enum ControllerDirection : ushort
{
    None,
    Up,
    Down,
    Left,
    Right
}
