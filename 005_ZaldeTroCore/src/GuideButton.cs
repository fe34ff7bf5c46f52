using System;
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>The pad's Xbox button as its own opener: short press opens, long press is left alone.</summary>
public sealed class GuideButton(IClock clock, IAppModeSwitcher mode) : SwitchedFeature
{
    readonly GuidePressTracker _tracker = new();
    IClock _clock = clock;
    IAppModeSwitcher _mode = mode;

    public override void Apply(AppSettings settings) => Enabled = settings.OpenCartridgeWithGuide;

    /// <summary>Open the cartridge on a quick release, ignore a long hold, and clear when disabled.</summary>
    public override async Task TickAsync(ControllerFrame? frame)
    {
        if (!Enabled) { _tracker.Reset(); return; }
        if (_tracker.Update(frame?.Guide == true, _clock.UtcNow))
            await _mode.EnterCartridgeAsync();
    }

}

/// <summary>Turns Guide edges and time into a tap, so a long hold never opens anything.</summary>
/// <remarks>
/// A press counts only when it ends within <see cref="ShortPress"/>.
/// </remarks>
public sealed class GuidePressTracker
{
    // A tap stays well under this; a hold rests past it.
    static readonly TimeSpan ShortPress = TimeSpan.FromMilliseconds(700);

    bool _held;
    DateTimeOffset _pressedAt;

    /// <summary>True when a completed tap should open the cartridge.</summary>
    public bool Update(bool pressed, DateTimeOffset now)
    {
        if (pressed && !_held) { _held = true; _pressedAt = now; return false; }
        if (pressed || !_held) return false;
        _held = false;
        return now - _pressedAt <= ShortPress;
    }

    /// <summary>Forget a held press, for when the feature is switched off.</summary>
    public void Reset() => _held = false;
}
