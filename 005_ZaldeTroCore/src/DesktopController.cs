/*
 * Turns the combined controller frames into desktop input through the mapper, but only while the
 * feature is enabled and the gate allows it; otherwise the mapper is paused.
 */
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>Desktop input behind the gate; its mapping is <see cref="DesktopControllerMapper"/>.</summary>
public sealed class DesktopController(DesktopControlGate gate, DesktopControllerMapper mapper, IClock clock)
    : SwitchedFeature
{
    private bool _active;

    public override void Apply(AppSettings settings) => Enabled = settings.ControlWindowsWithController;

    public override Task TickAsync(ControllerFrame? frame)
    {
        if (!Enabled)
        {
            // _active remembers the previous tick, so Pause is called once, on the switch from
            // enabled to disabled, and not on every idle tick.
            if (_active) mapper.Pause();
            _active = false;
        }
        else
        {
            _active = true;
            if (frame is { } f && gate.Allowed()) mapper.Update(f, clock.UtcNow);
            else mapper.Pause();
        }
        return Task.CompletedTask;
    }
}
