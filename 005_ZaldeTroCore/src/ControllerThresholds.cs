namespace ZaldeTro.Core;

/// <summary>
/// Where an analogue source counts as a press.
/// </summary>
public static class ControllerThresholds
{
    public const float Stick = 0.5f;
    public const float Trigger = 0.55f;
}
