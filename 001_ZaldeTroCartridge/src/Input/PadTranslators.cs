/*
 * Keeps one GamepadTranslator per pad id, created on first use, so each controller's held buttons
 * and repeat timing are tracked separately. Any pad that produces an action is reported to
 * ControllerKinds. Keep discards translators for absent pads, so a pad returning under the same id
 * starts fresh and its first frame is suppressed.
 */
namespace ZaldeTro.Cartridge.Input
{
  using ZaldeTro.Core;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public sealed class PadTranslators
  {
    public PadTranslators(ControllerKinds kinds)
    {
      _kinds = kinds;
    }

    public IReadOnlyList<NavAction> Translate(ControllerPad pad, TimeSpan now)
    {
      if (!_byPad.TryGetValue(pad.Id, out GamepadTranslator translator))
        _byPad[pad.Id] = translator = new GamepadTranslator();
      IReadOnlyList<NavAction> actions = translator.Translate(pad.Frame, now);
      if (actions.Count > 0)
        _kinds.ObserveUsed(pad);
      return actions;
    }

    public void Keep(IReadOnlyList<int> ids)
    {
      foreach (int id in _byPad.Keys.Where(id => !ids.Contains(id)).ToList())
        _byPad.Remove(id);
    }

    public void Reset()
    {
      foreach (GamepadTranslator translator in _byPad.Values)
        translator.Reset();
    }

    private readonly ControllerKinds _kinds;
    private readonly Dictionary<int, GamepadTranslator> _byPad = new Dictionary<int, GamepadTranslator>();
  }
}
