/*
 * Holds one immutable controller snapshot and reduces it to a single direction: Direction asks
 * DpadDirection first and reads the left stick only when no d-pad flag is set.
 */
namespace ZaldeTro.Core;

/// <summary>One observed state of a game controller. Sticks are -1..1, triggers 0..1.</summary>
public readonly record struct ControllerFrame(
    bool South = false, bool East = false, bool West = false, bool North = false,
    bool Back = false, bool Start = false,
    bool LeftShoulder = false, bool RightShoulder = false,
    bool Up = false, bool Down = false, bool Left = false, bool Right = false,
    float LeftX = 0, float LeftY = 0, float RightX = 0, float RightY = 0,
    float LeftTrigger = 0, float RightTrigger = 0,
    bool Guide = false)
{
    /// <summary>
    /// A trigger counts as pressed from ControllerThresholds.Trigger upward, the threshold value
    /// itself included.
    /// </summary>
    public bool LeftTriggerDown => LeftTrigger >= ControllerThresholds.Trigger;
    public bool RightTriggerDown => RightTrigger >= ControllerThresholds.Trigger;

    /// The direction the d-pad points, if any.
    public ControllerDirection DpadDirection() => (Up, Down, Left, Right) switch
    {
        (true, _, _, _) => ControllerDirection.Up,
        (_, true, _, _) => ControllerDirection.Down,
        (_, _, true, _) => ControllerDirection.Left,
        (_, _, _, true) => ControllerDirection.Right,
        _ => ControllerDirection.None,
    };

    /// The direction being pushed, from either the d-pad or the left stick.
    public ControllerDirection Direction()
    {
        // The order of the d-pad arms sets priority, so with Up and Left both held this returns Up
        // and the stick is ignored.
        ControllerDirection dpad = DpadDirection();
        return dpad != ControllerDirection.None ? dpad : StickDirection();
    }

    private ControllerDirection StickDirection()
    {
        // The larger axis decides, and a tie counts as horizontal. For LeftX 0.6 and LeftY -0.8
        // the vertical branch runs and gives Up once 0.8 passes the stick threshold, since
        // negative Y means Up here.
        bool horizontal = Math.Abs(LeftX) >= Math.Abs(LeftY);
        return horizontal
            ? LeftX < -ControllerThresholds.Stick ? ControllerDirection.Left
                : LeftX > ControllerThresholds.Stick ? ControllerDirection.Right
                : ControllerDirection.None
            : LeftY < -ControllerThresholds.Stick ? ControllerDirection.Up
                : LeftY > ControllerThresholds.Stick ? ControllerDirection.Down
                : ControllerDirection.None;
    }
}
