namespace ZaldeTro.Core;

/// <summary>
/// The kit's own keyboard, drawn over the UI and driven from the pad, for typing without one.
/// </summary>
public interface IDesktopKeyboard
{
    bool IsOpen { get; }

    void Open();

    void Close();

    /// <summary>Reads this frame's controls while it is open; ignores them while it is shut.</summary>
    void Handle(ControllerFrame frame, DateTimeOffset now);
}
