namespace ZaldeTro.Core;

/// <summary>
/// What the play button says for a game.
/// <list type="bullet">
///   <item>Ready: <c>Play</c>.</item>
///   <item>Running: <c>Continue</c>.</item>
///   <item>Exited with an error: <c>Try again</c>.</item>
/// </list>
/// </summary>
public static class PlayStateText
{
    public const string TryAgain = "Try again";

    public static string Label(bool isRunning, string? error) =>
        isRunning ? "Continue" : error != null ? TryAgain : "Play";

    /// <summary>
    /// Continue with no window to show: a plain line saying so.
    /// </summary>
    public static string NoWindow(string title) => title + " has no window to show.";
}
