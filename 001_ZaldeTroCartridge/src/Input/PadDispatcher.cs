/*
 * Processes one poll's worth of controller input. It drops translators for pads that disappeared
 * and updates PadTurns with the current ids, abandoning turn screens when Update reports a change,
 * then starts the next one. Each permitted pad's actions are routed to InputRouter, while a pad
 * without a turn can only request one by pressing Accept. Only permitted pads feed the combined
 * value used for stick scrolling.
 */
namespace ZaldeTro.Cartridge.Input
{
  using Avalonia.Controls;
  using ZaldeTro.Cartridge.Services;
  using ZaldeTro.Core;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;

  public sealed class PadDispatcher
  {
    public PadDispatcher(PadTurns turns, PadTranslators translators, InputRouter router, TurnScreens screens)
    {
      _turns = turns;
      _translators = translators;
      _router = router;
      _screens = screens;
    }

    public async Task DispatchAsync(IReadOnlyList<ControllerPad> pads, TimeSpan now, TopLevel top)
    {
      var ids = pads.Select(p => p.Id).ToList();
      _translators.Keep(ids);
      if (_turns.Update(ids))
        await _screens.AbandonAsync();
      await _screens.StartNextAsync();
      var operating = new List<ControllerPad>();
      foreach (var pad in pads)
        if (await HandleAsync(pad, now, top))
          operating.Add(pad);
      _router.Scroll(ControllerPads.Combine(operating), now, top);
    }

    private async Task<bool> HandleAsync(ControllerPad pad, TimeSpan now, TopLevel top)
    {
      var actions = _translators.Translate(pad, now);
      // Translation runs before the turn check, so a waiting pad's held and repeat state stays
      // current.
      if (!_turns.CanOperate(pad.Id))
      {
        if (actions.Contains(NavAction.Accept))
          _turns.Request(pad.Id);
        return false;
      }
      foreach (var action in actions)
        await _router.HandleAsync(action, top);
      return true;
    }

    private readonly PadTurns _turns;
    private readonly PadTranslators _translators;
    private readonly InputRouter _router;
    private readonly TurnScreens _screens;
  }
}
