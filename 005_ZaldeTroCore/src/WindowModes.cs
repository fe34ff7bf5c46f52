using System.Linq;

namespace ZaldeTro.Core;

/// <summary>
/// The window modes a game can be presented in.
/// </summary>
public static class WindowModes
{
    // The window playing is presented as, which is what must carry from screen to screen.
    public const string Fullscreen = "fullscreen";
    public const string Borderless = "borderless";
    public const string Windowed = "windowed";
}
