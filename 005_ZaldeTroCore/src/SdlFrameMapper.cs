/*
 * Builds a ControllerFrame by asking the caller's callbacks for fixed button and axis indices, and
 * scales the axes through PadAxes.
 */
namespace ZaldeTro.Core;

/// <summary>Turning SDL's buttons and axes into a ControllerFrame.</summary>
public static class SdlFrameMapper
{
    public static ControllerFrame Map(Func<int, bool> button, Func<int, short> axis)
    {
        // Stick axes become -1..1 and trigger axes are clamped to 0..1, so a negative raw trigger
        // reading gives 0. Guide reads button 5, which lies between Back and Start.
        return new ControllerFrame(
            South: button(0),
            East: button(1),
            West: button(2),
            North: button(3),
            Back: button(4),
            Start: button(6),
            LeftShoulder: button(9),
            RightShoulder: button(10),
            Up: button(11),
            Down: button(12),
            Left: button(13),
            Right: button(14),
            LeftX: PadAxes.Stick(axis(0)),
            LeftY: PadAxes.Stick(axis(1)),
            RightX: PadAxes.Stick(axis(2)),
            RightY: PadAxes.Stick(axis(3)),
            LeftTrigger: PadAxes.Trigger(axis(4)),
            RightTrigger: PadAxes.Trigger(axis(5)),
            Guide: button(5));
    }
}
