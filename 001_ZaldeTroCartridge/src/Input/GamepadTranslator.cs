/*
 * Turns one controller's successive frames into discrete navigation actions. Directions pass
 * through KeyRepeat for held-key repeating, and buttons yield an action only on the frame they go
 * from up to down. Because the state is per pad, PadTranslators keeps one instance for each
 * controller.
 */
namespace ZaldeTro.Cartridge.Input
{
  using ZaldeTro.Core;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public sealed class GamepadTranslator
  {
    private readonly HashSet<NavAction> _held = new HashSet<NavAction>();
    private readonly KeyRepeat _repeat = new KeyRepeat();
    private bool _primed;

    public void Reset()
    {
      _held.Clear();
      _repeat.Reset();
      _primed = false;
    }

    public IReadOnlyList<NavAction> Translate(ControllerFrame? frame, TimeSpan now)
    {
      List<NavAction> presses = new List<NavAction>();
      ControllerDirection direction = frame?.Direction() ?? ControllerDirection.None;
      // Adding the epoch only converts the elapsed time to the DateTimeOffset that KeyRepeat
      // takes; the direction's enum value serves as the key code and is cast back in the callback.
      _repeat.Update((ushort)direction, DateTimeOffset.UnixEpoch + now, key => presses.Add(Of((ControllerDirection)key)));
      List<NavAction> buttons = frame is ControllerFrame pad ? Buttons.Where(b => b.IsDown(pad)).Select(b => b.Action).ToList() : [];
      // HashSet.Add is true only for buttons not already held, so a held button yields a single
      // press.
      presses.AddRange(buttons.Where(_held.Add));
      // Forgets released buttons, so pressing one again counts as new.
      _held.IntersectWith(buttons);
      // The first frame after construction or Reset only records state, so buttons already down
      // when input resumes do not fire.
      if (!_primed)
        presses.Clear();
      _primed = true;
      return presses;
    }

    private static NavAction Of(ControllerDirection direction) => direction switch
    {
      ControllerDirection.Up => NavAction.Up,
      ControllerDirection.Down => NavAction.Down,
      ControllerDirection.Left => NavAction.Left,
      _ => NavAction.Right
    };

    /// <summary>
    /// Buttons are checked in this order, so simultaneous presses come out in this order, after any
    /// direction press.
    /// </summary>
    private static readonly (Func<ControllerFrame, bool> IsDown, NavAction Action)[] Buttons =
    [
      (f => f.South, NavAction.Accept),
      (f => f.East, NavAction.Back),
      (f => f.Start, NavAction.Menu),
      (f => f.West, NavAction.ButtonX),
      (f => f.North, NavAction.ButtonY),
      (f => f.LeftShoulder, NavAction.ButtonLb),
      (f => f.RightShoulder, NavAction.ButtonRb),
      (f => f.LeftTriggerDown, NavAction.ButtonLt),
      (f => f.RightTriggerDown, NavAction.ButtonRt),
      (f => f.Up, NavAction.DpadUp),
      (f => f.Down, NavAction.DpadDown),
    ];
  }
}
