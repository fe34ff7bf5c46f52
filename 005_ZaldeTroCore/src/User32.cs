namespace ZaldeTro.Core;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Windows owns and knows how to move a window, so asking it beats guessing from a screenshot.
/// The declarations are kept out of the rest of the app so that the unsafe surface is one file.
/// </summary>
[SuppressMessage(
    "Interoperability",
    "CA1401:P/Invokes should not be visible",
    Justification = "One place, deliberately: the rest of the app moves windows through the methods here.")]
public static class User32
{
    public struct WindowPlacement
    {
        public int Length;
        public int Flags;
        public int ShowCommand;
        public int MinX;
        public int MinY;
        public int MaxX;
        public int MaxY;
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        // A struct's parameterless constructor cannot pre-set Length. New() is the only obvious
        // way to obtain a correctly sized value, so direct callers to it.
        public static WindowPlacement New() => new() { Length = Marshal.SizeOf<WindowPlacement>() };
    }

    /// <summary>Keyboard focus and menus, which the plain window sizes do not carry.</summary>
    public struct ThreadInfo
    {
        public int Size;
        public int Flags;
        public nint Active;
        public nint Focus;
        public nint Capture;
        public nint MenuOwner;
        public nint MoveSize;
        public nint Caret;
        public Rect CaretRect;

        public static ThreadInfo New() => new() { Size = Marshal.SizeOf<ThreadInfo>() };
    }

    /// <summary>In pixels, and in the client area of the window it is measured from.</summary>
    public struct Point
    {
        public int X;
        public int Y;
    }

    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    public delegate bool WindowVisitor(nint window, nint state);

    // SW_RESTORE puts a window back where it was before it was shrunk.
    public const int ShowRestore = 9;

    /// <summary>The standard way to ask a window's own program to close. Unlike killing the process, it
    /// lets a game write its save.</summary>
    public const uint CloseMessage = 0x0010;

    [DllImport("user32.dll")]
    public static extern bool IsIconic(nint window);

    [DllImport("user32.dll")]
    public static extern bool ShowWindow(nint window, int command);

    [DllImport("user32.dll")]
    public static extern bool BringWindowToTop(nint window);

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(nint window);

    [DllImport("user32.dll")]
    public static extern nint GetForegroundWindow();

    [DllImport("user32.dll")]
    public static extern bool GetWindowPlacement(nint window, ref WindowPlacement value);

    [DllImport("user32.dll")]
    public static extern bool SetWindowPlacement(nint window, ref WindowPlacement value);

    [DllImport("user32.dll")]
    public static extern bool EnumWindows(WindowVisitor visitor, nint state);

    [DllImport("user32.dll")]
    public static extern bool IsWindowVisible(nint window);

    [DllImport("user32.dll")]
    public static extern bool IsWindow(nint window);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern int GetWindowText(nint window, StringBuilder text, int capacity);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern int GetClassName(nint window, StringBuilder text, int capacity);

    [DllImport("user32.dll")]
    public static extern uint GetWindowThreadProcessId(nint window, out uint processId);

    [DllImport("user32.dll")]
    public static extern bool PostMessage(nint window, uint message, nint wParam, nint lParam);

    [DllImport("user32.dll")]
    public static extern bool GetGUIThreadInfo(uint thread, ref ThreadInfo info);

    [DllImport("user32.dll")]
    public static extern bool ClientToScreen(nint window, ref Point point);

    [DllImport("user32.dll")]
    public static extern bool GetCursorPos(out Point point);
}
