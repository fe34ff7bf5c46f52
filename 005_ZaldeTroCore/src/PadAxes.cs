namespace ZaldeTro.Core;

/// Raw axis readings, scaled the way ControllerFrame wants them.
internal static class PadAxes
{
    public static float Stick(short value) => Math.Clamp(value / 32767f, -1, 1);

    public static float Trigger(short value) => Math.Clamp(value / 32767f, 0, 1);
}
