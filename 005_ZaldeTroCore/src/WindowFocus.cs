namespace ZaldeTro.Core;

/// <summary>
/// Gives a window the keyboard: restores it when it is minimised, raises it and asks Windows to make it
/// the foreground window.
/// </summary>
public static class WindowFocus
{
    public static bool BringToFront(nint window)
    {
        if (window == 0)
        {
            return false;
        }

        if (User32.IsIconic(window))
        {
            User32.ShowWindow(window, User32.ShowRestore);
        }

        User32.BringWindowToTop(window);

        return User32.SetForegroundWindow(window);
    }
}
