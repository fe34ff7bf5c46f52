/*
 * Scrolls the nearest scrollable ancestor of the focused element with a stick axis, scaling each
 * step by the real time between calls.
 */
namespace ZaldeTro.Cartridge.Input
{
  using Avalonia;
  using Avalonia.Controls;
  using Avalonia.VisualTree;
  using System;
  using System.Linq;

  public sealed class StickScroller
  {
    private const double DeadZone = 0.18;
    private const double PixelsPerSecond = 900.0;
    private const double LongestStep = 0.05;
    private const double FirstStep = 0.016;

    private TimeSpan? _last;

    public void Apply(float axis, TimeSpan now, TopLevel top)
    {
      // Capping the gap at 50 ms prevents jumps after pauses; the first call assumes 16 ms.
      double seconds = _last is TimeSpan last ? Math.Clamp((now - last).TotalSeconds, 0.0, LongestStep) : FirstStep;
      // Updated even inside the dead zone, so the next active call measures from here.
      _last = now;
      if (!float.IsFinite(axis) || Math.Abs(axis) <= DeadZone)
        return;
      ScrollViewer viewer = Scrollable(top);
      if (viewer is null)
        return;
      // Rescales the part past the dead zone to 0–1 and squares it: an axis of 0.59 gives 0.5,
      // then 0.25 × 900 = 225 px/s, or 6.75 px per 30 ms step.
      double speed = Math.Clamp((Math.Abs(axis) - DeadZone) / (1.0 - DeadZone), 0.0, 1.0);
      double delta = Math.Sign(axis) * speed * speed * PixelsPerSecond * seconds;
      double max = Math.Max(0.0, viewer.Extent.Height - viewer.Viewport.Height);
      viewer.Offset = new Avalonia.Vector(viewer.Offset.X, Math.Clamp(viewer.Offset.Y + delta, 0.0, max));
    }

    private static ScrollViewer Scrollable(TopLevel top)
    {
      if (top.FocusManager?.GetFocusedElement() is not Visual node)
        return null;
      // Skips viewers whose content already fits, so an outer viewer that can scroll is found.
      return node.GetSelfAndVisualAncestors().OfType<ScrollViewer>().FirstOrDefault(v => v.Extent.Height > v.Viewport.Height);
    }
  }
}
