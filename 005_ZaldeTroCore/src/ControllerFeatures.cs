using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>
/// The controller behaviours, fed one combined frame from every pad per round.
/// </summary>
public sealed class ControllerFeatures(IEnumerable<IControllerFeature> features, IControllerReader reader)
{
    private readonly IReadOnlyList<IControllerFeature> _features = [.. features];

    public void Apply(AppSettings settings)
    {
        foreach (IControllerFeature f in _features) f.Apply(settings);
    }

    public void SwitchOff()
    {
        foreach (IControllerFeature f in _features) f.Enabled = false;
    }

    /// <summary>
    /// False when no controller frame was read. Pads are read only while a behaviour is enabled; every
    /// behaviour still ticks on a round without a frame.
    /// </summary>
    public async Task<bool> RoundAsync()
    {
        ControllerFrame? frame = _features.Any(f => f.Enabled)
            ? ControllerPads.Combine(reader.Read()) : null;
        foreach (IControllerFeature f in _features) await f.TickAsync(frame);
        return frame.HasValue;
    }
}
