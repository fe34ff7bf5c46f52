/*
 * Polls controllers every 30 ms on the UI thread and hands the pads to PadDispatcher along with a
 * monotonic timestamp. Nothing happens until Start supplies the window. While the window is
 * inactive or the active check fails, every translator is reset so that held buttons are not
 * replayed later. OneAtATime keeps asynchronous dispatches from overlapping.
 */
namespace ZaldeTro.Cartridge.Input
{
  using Avalonia.Controls;
  using Avalonia.Input;
  using Avalonia.Threading;
  using ZaldeTro.Contracts;
  using ZaldeTro.Core;
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;

  public sealed class GamepadPoller
  {
    public GamepadPoller(IControllerReader reader, PadDispatcher dispatcher, PadTranslators translators, ControllerKinds kinds)
    {
      _reader = reader;
      _dispatcher = dispatcher;
      _translators = translators;
      _kinds = kinds;
    }

    public void Start(Window window, Func<bool> active)
    {
      _window = window;
      _active = active;
      DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(30.0) };
      timer.Tick += this.OnTick;
      timer.Start();
    }

    private async void OnTick(object sender, EventArgs e)
    {
      Window window = _window;
      // A tick arriving while the previous dispatch is still awaiting is skipped, not queued.
      if (window == null || _turn.IsBusy)
        return;
      if (!window.IsActive || !_active())
      {
        _translators.Reset();
        return;
      }
      await _turn.TryRunAsync(async () =>
      {
        IReadOnlyList<ControllerPad> pads = _reader.Read();
        _kinds.Observe(pads);
        await _dispatcher.DispatchAsync(pads, _clock.Elapsed, window);
      });
    }

    private readonly IControllerReader _reader;
    private readonly PadDispatcher _dispatcher;
    private readonly PadTranslators _translators;
    private readonly ControllerKinds _kinds;
    /// <summary>
    /// Started at construction; its elapsed time is the clock against which repeat and scroll
    /// intervals are measured.
    /// </summary>
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private Window _window;
    private Func<bool> _active = () => true;
    private readonly OneAtATime _turn = new OneAtATime();
  }
}
