namespace ZaldeTro.Core;

/// <summary>
/// Pointer, scrolling and keystrokes, drawn the way a keyboard and mouse do.
/// </summary>
public interface IDesktopInput
{
    void Move(int dx, int dy);

    /// <summary>A mouse wheel's notches.</summary>
    void Scroll(int vertical, int horizontal);

    void MouseButton(bool right, bool down);

    /// <summary>A key by its Windows code.</summary>
    void Key(ushort key, bool down);

    /// <summary>Text typed.</summary>
    void Text(string text);
}
