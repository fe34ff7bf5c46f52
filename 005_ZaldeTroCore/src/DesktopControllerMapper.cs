using System;
using System.Linq;

namespace ZaldeTro.Core;

/// <summary>Whole controller frames become ordinary Windows mouse and keyboard events.</summary>
public sealed class DesktopControllerMapper
{
    const ushort Z = 90, C = 67, V = 86;
    readonly DesktopPointer _pointer;
    readonly DesktopKeys _keys;
    ControllerFrame _previous;
    DateTimeOffset? _lastRound;
    readonly IKitWindowOpener _kit;
    readonly IDesktopKeyboard _keyboard;
    readonly KeyRepeat _repeat = new();

    public DesktopControllerMapper(IDesktopInput input, IKitWindowOpener kit, IDesktopKeyboard keyboard)
    {
        _kit = kit;
        _keyboard = keyboard;
        _pointer = new DesktopPointer(input);
        _keys = new DesktopKeys(input);
    }

    /// <summary>Sticks move and scroll; LT held switches the buttons to the shortcut layer.</summary>
    public void Update(ControllerFrame frame, DateTimeOffset now)
    {
        var elapsed = Elapsed(now);
        if (_waitingForRelease)
        {
            _waitingForRelease = AnyHeld(frame);
            _previous = frame;
            return;
        }

        // An open on-screen keyboard takes every frame.
        if (_keyboard.IsOpen) { Type(frame, now); return; }

        var layer = frame.LeftTriggerDown;
        _pointer.Move(frame.LeftX, frame.LeftY, elapsed);
        _pointer.Scroll(frame.RightX, frame.RightY, elapsed);
        _pointer.Buttons(frame.South && !layer, frame.South && layer);

        // RT opens the window switcher once per press.
        if (!layer && frame.RightTriggerDown && !_previous.RightTriggerDown) { OpenSwitcher(); _previous = frame; return; }
        if (layer) Shortcuts(frame); else Plain(frame, now);
        _previous = frame;
    }

    // Time since the previous frame; zero for the first frame after a pause.
    TimeSpan Elapsed(DateTimeOffset now)
    {
        var elapsed = now - (_lastRound ?? now);
        _lastRound = now;
        return elapsed;
    }

    // Ctrl+Alt+Tab opens Windows' task switcher.
    void OpenSwitcher()
    {
        _keys.Tap(DesktopKeys.Tab, DesktopKeys.Control, DesktopKeys.Alt);
        Pause();
    }

    void Type(ControllerFrame frame, DateTimeOffset now)
    {
        _pointer.Release();
        _repeat.Reset();
        _keyboard.Handle(frame, now);
        _previous = frame;
        _waitingForRelease = !_keyboard.IsOpen;
    }

    // Lets go of everything and ignores input until all buttons are released.
    public void Pause()
    {
        _keyboard.Close();
        _pointer.Release();
        _repeat.Reset();
        _lastRound = null;
        _waitingForRelease = true;
    }

    void Plain(ControllerFrame f, DateTimeOffset now)
    {
        var arrow = DesktopKeys.Of(f.DpadDirection());
        var direction = arrow != 0 ? arrow : f.West ? DesktopKeys.Backspace : (ushort)0;
        _repeat.Update(direction, now, key => _keys.Tap(key));
        Press(PlainKeys, f);
        if (f.Start && !_previous.Start) _kit.Show();
        if (f.North && !_previous.North) _keyboard.Open();
    }

    /// <summary>LT layer: undo, copy, paste, the Start menu and Windows window placement.</summary>
    void Shortcuts(ControllerFrame f)
    {
        _repeat.Reset();
        Press(LayerKeys, f);
    }

    // Taps each binding once, on the frame its button goes down.
    void Press(Binding[] bindings, ControllerFrame frame)
    {
        foreach (var chord in bindings)
            if (chord.Button(frame) && !chord.Button(_previous)) _keys.Tap(chord.Key, chord.Modifiers);
    }

    // Input is ignored until every button and trigger has been let go.
    bool _waitingForRelease = true;

    // True while any button or trigger is still down.
    static bool AnyHeld(ControllerFrame f) =>
        new[] { f.South, f.East, f.West, f.North, f.Back, f.Start, f.Guide,
                f.LeftShoulder, f.RightShoulder, f.Up, f.Down, f.Left, f.Right }
            .Any(held => held) || f.LeftTriggerDown || f.RightTriggerDown;

    // Plain layer while LT is not held.
    static readonly Binding[] PlainKeys = [
        new(f => f.East, DesktopKeys.Escape),
        new(f => f.LeftShoulder, DesktopKeys.Left, DesktopKeys.Alt),
        new(f => f.RightShoulder, DesktopKeys.Right, DesktopKeys.Alt)
    ];

    // Shortcut layer while LT is held.
    static readonly Binding[] LayerKeys = [
        new(f => f.East, Z, DesktopKeys.Control),
        new(f => f.West, C, DesktopKeys.Control),
        new(f => f.North, V, DesktopKeys.Control),
        new(f => f.Start, DesktopKeys.Windows),
        new(f => f.LeftShoulder, DesktopKeys.Left, DesktopKeys.Windows, DesktopKeys.Shift),
        new(f => f.RightShoulder, DesktopKeys.Right, DesktopKeys.Windows, DesktopKeys.Shift),
        new(f => f.Up, DesktopKeys.Up, DesktopKeys.Windows),
        new(f => f.Down, DesktopKeys.Down, DesktopKeys.Windows),
        new(f => f.Left, DesktopKeys.Left, DesktopKeys.Windows),
        new(f => f.Right, DesktopKeys.Right, DesktopKeys.Windows)
    ];

    sealed record Binding(Func<ControllerFrame, bool> Button, ushort Key, params ushort[] Modifiers);
}
