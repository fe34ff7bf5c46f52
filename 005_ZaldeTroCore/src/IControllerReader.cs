namespace ZaldeTro.Core;

/// <summary>
/// Reads the joysticks attached to the machine this runs on.
/// </summary>
public interface IControllerReader
{
    IReadOnlyList<ControllerPad> Read();
}
