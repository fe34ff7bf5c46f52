namespace ZaldeTro.Core;

/// <summary>One connected controller: which pad, which kind of face, the buttons.</summary>
public sealed record ControllerPad(int Id, ControllerKind Kind, ControllerFrame Frame);

/// <summary>Putting the controllers in the room together into one.</summary>
public static class ControllerPads
{
    /// <summary>Every pad's buttons as one. Null when none are connected.</summary>
    public static ControllerFrame? Combine(this IReadOnlyList<ControllerPad> pads)
        => pads.Count == 0 ? null : pads.Select(pad => pad.Frame).Aggregate(Merge);

    /// <remarks>
    /// Buttons and d-pads are taken from whichever controller is pressing them; sticks
    /// and trigger readings from the one being moved the hardest.
    /// </remarks>
    private static ControllerFrame Merge(ControllerFrame a, ControllerFrame b)
    {
        (float leftX, float leftY) = Stronger(a.LeftX, a.LeftY, b.LeftX, b.LeftY);
        (float rightX, float rightY) = Stronger(a.RightX, a.RightY, b.RightX, b.RightY);

        return new ControllerFrame(
            South: a.South || b.South, East: a.East || b.East, West: a.West || b.West,
            North: a.North || b.North, Back: a.Back || b.Back, Start: a.Start || b.Start,
            LeftShoulder: a.LeftShoulder || b.LeftShoulder, RightShoulder: a.RightShoulder || b.RightShoulder,
            Up: a.Up || b.Up, Down: a.Down || b.Down, Left: a.Left || b.Left, Right: a.Right || b.Right,
            LeftX: leftX, LeftY: leftY, RightX: rightX, RightY: rightY,
            LeftTrigger: Math.Max(a.LeftTrigger, b.LeftTrigger), RightTrigger: Math.Max(a.RightTrigger, b.RightTrigger),
            Guide: a.Guide || b.Guide);
    }

    /// Whichever of the two is being pushed harder.
    private static (float X, float Y) Stronger(float ax, float ay, float bx, float by)
        => bx * bx + by * by > ax * ax + ay * ay ? (bx, by) : (ax, ay);
}
