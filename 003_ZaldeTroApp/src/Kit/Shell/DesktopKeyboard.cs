/*
 * Drives the Ui's keyboard overlay from controller frames and sends what it types to the desktop.
 * Open sets IsOpen at once and posts the overlay work to the UI thread; Handle then compares each
 * frame with the one before, so a held button acts once, while directions pass through KeyRepeat.
 * The overlay's Pressed actions become desktop input: characters through input.Text, and delete
 * and the arrows as key taps. A copy of the typed text feeds the overlay's preview.
 */
using Avalonia.Threading;
using ZaldeTro.Core;
using ZaldeTro.Ui;

namespace ZaldeTro.Kit.Shell;

/// <summary>
/// The Ui's on-screen keyboard over the desktop, driven from the pad: what it types goes to the app
/// in front through <see cref="IDesktopInput"/>.
/// </summary>
public sealed class DesktopKeyboard(IDesktopInput input) : IDesktopKeyboard
{
    // Stand-in keys for the four directions, so one repeat serves them all.
    private const ushort MoveUp = 1, MoveDown = 2, MoveLeft = 3, MoveRight = 4;

    /// <summary>
    /// Key taps for Enter, Backspace and the arrows go through this, onto the same input.
    /// </summary>
    private readonly DesktopKeys _keys = new(input);
    private readonly KeyRepeat _repeat = new();
    /// <summary>
    /// Created on the first Open, on the UI thread, then reused; Pressed is subscribed only once,
    /// at creation.
    /// </summary>
    private KeyboardOverlay? _overlay;
    /// <summary>
    /// Null right after Open, so the first frame is only recorded as the one to compare with.
    /// </summary>
    private ControllerFrame? _previous;
    /// <summary>
    /// Only what was typed since the last Open; shown as the preview, never sent anywhere.
    /// </summary>
    private string _typed = string.Empty;

    public bool IsOpen { get; private set; }

    public void Open()
    {
        if (IsOpen) return;
        IsOpen = true;
        _previous = null;
        _typed = string.Empty;
        // A held direction from before this Open starts over and does not repeat into it.
        _repeat.Reset();
        Dispatcher.UIThread.Post(() =>
        {
            if (_overlay is null)
            {
                _overlay = new KeyboardOverlay();
                _overlay.Keyboard.Pressed += OnPressed;
            }
            _overlay.Keyboard.Reset();
            _overlay.Keyboard.Preview = _typed;
            _overlay.ShowAtBottom();
        });
    }

    public void Close()
    {
        if (!IsOpen) return;
        IsOpen = false;
        Dispatcher.UIThread.Post(() => _overlay?.Hide());
    }

    public void Handle(ControllerFrame frame, DateTimeOffset now)
    {
        if (!IsOpen) return;
        // The press that opened the keyboard is not one of its own.
        if (_previous is not { } previous) { _previous = frame; return; }
        _previous = frame;

        _repeat.Update(Move(frame.Direction()), now, key => Apply(key switch
        {
            MoveUp => KeyboardButton.Up,
            MoveDown => KeyboardButton.Down,
            MoveLeft => KeyboardButton.Left,
            _ => KeyboardButton.Right,
        }));

        // East closes and ends the frame, so nothing else pressed in the same frame is applied.
        if (frame.East && !previous.East) { Close(); return; }
        // The right trigger sends Enter straight to the desktop instead of through the overlay.
        if (frame.RightTriggerDown && !previous.RightTriggerDown) _keys.Tap(DesktopKeys.Enter);
        if (frame.South && !previous.South) Apply(KeyboardButton.Accept);
        if (frame.West && !previous.West) Apply(KeyboardButton.ButtonX);
        if (frame.North && !previous.North) Apply(KeyboardButton.ButtonY);
        if (frame.LeftShoulder && !previous.LeftShoulder) Apply(KeyboardButton.ButtonLb);
        if (frame.RightShoulder && !previous.RightShoulder) Apply(KeyboardButton.ButtonRb);
        if (frame.LeftTriggerDown && !previous.LeftTriggerDown) Apply(KeyboardButton.ButtonLt);
        // Start is passed to the overlay as its right-trigger button.
        if (frame.Start && !previous.Start) Apply(KeyboardButton.ButtonRt);
    }

    private static ushort Move(ControllerDirection direction) => direction switch
    {
        ControllerDirection.Up => MoveUp,
        ControllerDirection.Down => MoveDown,
        ControllerDirection.Left => MoveLeft,
        ControllerDirection.Right => MoveRight,
        _ => 0,
    };

    /// <summary>
    /// Invoke waits for the overlay to handle the button, so buttons applied in one frame keep
    /// their order.
    /// </summary>
    private void Apply(KeyboardButton button) => Dispatcher.UIThread.Invoke(() => _overlay?.Keyboard.Apply(button));

    private void OnPressed(KeyboardAction action)
    {
        switch (action.Kind)
        {
            case KeyboardActionKind.Character:
                input.Text(action.Text);
                _typed += action.Text;
                break;
            case KeyboardActionKind.Delete:
                _keys.Tap(DesktopKeys.Backspace);
                // Backspace still reaches the desktop when the preview is empty; the preview just
                // stays empty.
                _typed = _typed.Length > 0 ? _typed[..^1] : _typed;
                break;
            case KeyboardActionKind.Left: _keys.Tap(DesktopKeys.Left); break;
            case KeyboardActionKind.Right: _keys.Tap(DesktopKeys.Right); break;
            // Returns so the preview is left alone once the keyboard closes.
            case KeyboardActionKind.Close: Close(); return;
        }
        if (_overlay is not null) _overlay.Keyboard.Preview = _typed;
    }
}
