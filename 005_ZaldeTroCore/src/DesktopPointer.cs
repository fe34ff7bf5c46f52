using System;

namespace ZaldeTro.Core;

/// <summary>Stick motion becomes Windows pointer movement, wheel steps and mouse buttons.</summary>
public sealed class DesktopPointer(IDesktopInput input)
{
    const float DeadZone = 0.16f, ScrollZone = 0.20f;
    const double SlowestPixelsPerSecond = 125, FastestExtraPixelsPerSecond = 1500, ScrollUnitsPerSecond = 2125;
    // Caps one frame's time so a stall never flings the pointer.
    static readonly TimeSpan LongestRound = TimeSpan.FromMilliseconds(50);

    bool _left, _right;
    double _moveX, _moveY, _wheelX, _wheelY;

    /// <summary>Moves the pointer at a speed that grows with stick deflection.</summary>
    public void Move(float x, float y, TimeSpan elapsed)
    {
        var seconds = Seconds(elapsed);
        _moveX = Carry(_moveX, Speed(x) * seconds, out var dx);
        _moveY = Carry(_moveY, Speed(y) * seconds, out var dy);
        if (dx != 0 || dy != 0) input.Move(dx, dy);
    }

    /// <summary>Scrolls both wheels once the stick leaves its zone; vertical runs against the stick's Y.</summary>
    public void Scroll(float x, float y, TimeSpan elapsed)
    {
        var seconds = Seconds(elapsed);
        _wheelY = Carry(_wheelY, Math.Abs(y) > ScrollZone ? -y * ScrollUnitsPerSecond * seconds : 0, out var scrollY);
        _wheelX = Carry(_wheelX, Math.Abs(x) > ScrollZone ? x * ScrollUnitsPerSecond * seconds : 0, out var scrollX);
        if (scrollX != 0 || scrollY != 0) input.Scroll(scrollY, scrollX);
    }

    /// <summary>Presses or releases each mouse button only when its state changes.</summary>
    public void Buttons(bool left, bool right)
    {
        if (_left != left) input.MouseButton(false, _left = left);
        if (_right != right) input.MouseButton(true, _right = right);
    }

    /// <summary>Lets go of both the left and the right button.</summary>
    public void Release() => Buttons(false, false);

    static double Seconds(TimeSpan elapsed) => Math.Clamp(elapsed.TotalSeconds, 0, LongestRound.TotalSeconds);

    // Emits the whole units and keeps the fraction for the next frame.
    static double Carry(double carried, double distance, out int whole)
    {
        var exact = carried + distance;
        whole = (int)exact;
        return exact - whole;
    }

    // Dead zone, then a curve from the slowest to the fastest speed.
    static double Speed(float value)
    {
        var magnitude = Math.Abs(value);
        if (magnitude < DeadZone) return 0;
        var scaled = Math.Pow((magnitude - DeadZone) / (1 - DeadZone), 1.7);
        return Math.Sign(value) * (SlowestPixelsPerSecond + FastestExtraPixelsPerSecond * scaled);
    }
}
