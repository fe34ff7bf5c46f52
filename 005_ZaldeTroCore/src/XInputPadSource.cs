using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldeTro.Core;

/// <summary>
/// XInput controllers only, all of them sharing one detected kind.
/// </summary>
public sealed class XInputPadSource : IPadSource
{
    private readonly HidControllerKindSource _kinds;
    private int _connected;
    private ControllerKind _kind;

    public XInputPadSource(HidControllerKindSource kinds) => _kinds = kinds;

    public IReadOnlyList<ControllerPad> Read()
    {
        if (!OperatingSystem.IsWindows()) return [];

        List<(int Index, ControllerFrame Frame)> pads = [];
        int connected = 0;
        for (int i = 0; i < XInputNative.Controllers; i++)
        {
            if (!XInputNative.TryGet(i, out XInputNative.State s)) continue;
            connected |= 1 << i;
            pads.Add((i, XInputFrame.From(s)));
        }

        // The kind is detected again only when the set of connected controllers changes.
        if (connected != _connected)
        {
            _connected = connected;
            _kind = connected == 0 ? ControllerKind.Xbox : _kinds.Detect();
        }

        return [.. pads.Select(f => new ControllerPad(f.Index, _kind, f.Frame))];
    }
}
