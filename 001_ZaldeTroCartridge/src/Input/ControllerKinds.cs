/*
 * Tracks whether button prompts use Nintendo or Xbox styling, raising Changed only when the family
 * actually switches.
 */
namespace ZaldeTro.Cartridge.Input
{
  using ZaldeTro.Core;
  using ZaldeTro.Ui;
  using System.Collections.Generic;

  public sealed class ControllerKinds
  {
    public event System.Action Changed;

    public void Observe(IReadOnlyList<ControllerPad> pads)
    {
      // With several pads, only a pad that produces input can switch the family.
      if (pads.Count == 1)
        ObserveUsed(pads[0]);
    }

    public void ObserveUsed(ControllerPad pad)
    {
      InputFamily family = pad.Kind == ControllerKind.Switch ? InputFamily.Nintendo : InputFamily.Xbox;
      if (family == Current)
        return;
      Current = family;
      Changed?.Invoke();
    }

    public InputFamily Current { get; private set; } = InputFamily.Xbox;
  }
}
