/*
 * Keeps one open SDL handle per connected gamepad and returns their polled state. SDL is started
 * lazily on the first Read. Each later Read, under a lock, pumps events, empties SDL's queue,
 * brings the open handles in line with the connected ids and returns pads sorted by instance id.
 * Dispose closes every handle and shuts SDL down.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldeTro.Core;

/// <summary>
/// Every gamepad SDL connects, ordered by its instance id. A handle that is gone or no longer connected is closed.
/// </summary>
public sealed class SdlPadSource : IPadSource, IDisposable
{
    private readonly object _gate = new();
    private readonly Dictionary<uint, nint> _open = [];
    /// <summary>
    /// null means not yet tried, true means SDL started, and false means it failed to start or the
    /// source was disposed.
    /// </summary>
    private bool? _ready;

    public IReadOnlyList<ControllerPad> Read()
    {
        lock (_gate)
        {
            _ready ??= Start();
            // Returns null rather than an empty list when SDL is unavailable; after Dispose it
            // keeps returning null and never starts SDL again.
            if (_ready != true) return null;

            SdlNative.PumpEvents();
            // Events are never read, so the queue is emptied each round to stop it growing.
            SdlNative.FlushEvents(0, uint.MaxValue);
            Sync(SdlNative.ConnectedIds());
            return _open.OrderBy(p => p.Key).Select(p => Pad(p.Key, p.Value)).ToList();
        }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            foreach (nint handle in _open.Values) SdlNative.CloseGamepad(handle);
            _open.Clear();
            if (_ready == true) SdlNative.Quit();
            _ready = false;
        }
    }

    private static bool Start()
    {
        try
        {
            // The hint is set before Init so pads keep updating while another window has focus.
            SdlNative.SetHint("SDL_JOYSTICK_ALLOW_BACKGROUND_EVENTS", "1");
            return SdlNative.Init(SdlNative.InitGamepad);
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or BadImageFormatException)
        {
            return false;
        }
    }

    private void Sync(List<uint> present)
    {
        // ToList takes a snapshot of the keys first, because removing entries while enumerating
        // the dictionary would throw.
        foreach (uint id in _open.Keys.Where(id => !present.Contains(id) || !SdlNative.Connected(_open[id])).ToList())
        {
            SdlNative.CloseGamepad(_open[id]);
            _open.Remove(id);
        }
        foreach (uint id in present.Where(id => !_open.ContainsKey(id)))
        {
            nint handle = SdlNative.OpenGamepad(id);
            // A failed open leaves the id out, so the next Sync tries to open it again.
            if (handle != 0) _open[id] = handle;
        }
    }

    private static ControllerPad Pad(uint id, nint handle) => new(
        (int)id,
        SdlPadKind.From(SdlNative.GamepadType(handle)),
        SdlFrameMapper.Map(button => SdlNative.Button(handle, button), axis => SdlNative.Axis(handle, axis)));
}
