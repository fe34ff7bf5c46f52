namespace ZaldeTro.Core;

/// <summary>The top-level window that was foreground when the console moved to the desktop.</summary>
public sealed record ForegroundWindow(string App, string Class, string Title, bool Visible = true)
{
    // Never resolved, or no foreground.
    public bool IsNone => ReferenceEquals(this, None);
    public static readonly ForegroundWindow None = new("", "", "", Visible: false);
}
