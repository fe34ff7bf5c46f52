// Stands in for: pointer and keyboard input injected into the desktop (the Kit's SendInputDesktop: SendInput).
// Nothing reaches the desktop.
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

/// <summary>
/// Records each event as a line: "move 3 -2", "scroll 120 0" (vertical, horizontal), "button right down",
/// "key 0x0D up", "text abc".
/// </summary>
public sealed class StandInDesktopInput : IDesktopInput
{
    public Recorded<string> Sent { get; } = new();

    public void Move(int dx, int dy) => Sent.Add($"move {dx} {dy}");

    public void Scroll(int vertical, int horizontal) => Sent.Add($"scroll {vertical} {horizontal}");

    public void MouseButton(bool right, bool down) => Sent.Add($"button {(right ? "right" : "left")} {(down ? "down" : "up")}");

    public void Key(ushort key, bool down) => Sent.Add($"key 0x{key:X2} {(down ? "down" : "up")}");

    public void Text(string text) => Sent.Add($"text {text}");
}
