namespace ZaldeTro.Core;

/// <summary>
/// The Windows surfaces a native controller navigation keeps receiving chords on, so only <i>their</i> chords reach it and
/// anything else still launches the layout. Restricted to windowless hosts and switchers: Start's menu, search and Quick
/// Settings open searched inside <c>explorer.exe</c> itself, beside a taskbar whose own chords must keep launching.
/// </summary>
public sealed class NativeNavigationSurfaces(WindowsControllerNavigation navigation)
{
    /// <summary>Hosts carrying no window of their own: invisible there, they only forward what their child receives.</summary>
    private static readonly string[] Hosts =
    [
        "ApplicationFrameHost", "StartMenuExperienceHost", "ShellExperienceHost", "SearchHost", "SearchApp", "TextInputHost",
    ];

    private static readonly string[] ExplorerClasses =
    [
        "Shell_TrayWnd", "Shell_SecondaryTrayWnd", "XamlExplorerHostIslandWindow_WASDK",
        "XamlExplorerHostIslandWindow", "Windows.UI.Core.CoreWindow",
    ];

    private static readonly string[] SwitcherClasses = ["MultitaskingViewFrame", "TaskSwitcherWnd"];

    /// <summary>Whether <paramref name="window"/> is a surface <see cref="WindowsControllerNavigation"/> has asked to own.</summary>
    public bool Handles(ForegroundWindow window)
    {
        if (window.App.StartsWith("GameBar", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return IsShellSurface(window) && !navigation.IsOff();
    }

    private static bool IsShellSurface(ForegroundWindow window)
        => window.App.StartsWith("SystemSettings", StringComparison.OrdinalIgnoreCase)
        || Hosts.Contains(window.App, StringComparer.OrdinalIgnoreCase)
        || IsExplorerSurface(window)
        || IsSwitcher(window);

    /// <remarks>
    /// Start's menu opens as a popup bridged into Explorer, so the host alone would claim the very chords the taskbar has to
    /// keep launching Carl's Console with; its title tells that site apart from the taskbar's own.
    /// </remarks>
    private static bool IsExplorerSurface(ForegroundWindow window)
        => window.App.Equals("explorer", StringComparison.OrdinalIgnoreCase)
            && (ExplorerClasses.Contains(window.Class)
                || (window.Class == "Microsoft.UI.Content.PopupWindowSiteBridge"
                    && window.Title is "Start" or "Search"));

    /// <remarks>
    /// The window comes and goes with no owning process of its own, and Alt+Tab is the most reflexive chord a controller has,
    /// so leaving it — and everything already on screen — without it handing over its chords would strand the timeline.
    /// </remarks>
    private static bool IsSwitcher(ForegroundWindow window)
        => (window.App.Equals("explorer", StringComparison.OrdinalIgnoreCase)
            || window.App.Equals("ShellExperienceHost", StringComparison.OrdinalIgnoreCase))
           && (SwitcherClasses.Contains(window.Class) || window.Title is "Task Switching" or "Opgaveskift");
}
