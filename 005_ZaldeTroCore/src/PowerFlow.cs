namespace ZaldeTro.Core;

/// <summary>
/// Turns the power action you clicked into the question to put to you, then into the action itself, once you have
/// answered. A running game this app started is closed first; a running game it did not start blocks the action
/// (<c>Blocked</c>), and the question offers to check again instead.
/// </summary>
public sealed class PowerFlow(GameCloser closer, IPowerActions power)
{
    /// <summary>
    /// The question <paramref name="action"/> puts to you before it runs.
    /// </summary>
    public async Task<PowerQuestion> AskAsync(PowerAction action, CancellationToken ct)
    {
        var label = PowerTexts.Label(action);
        var game = await closer.FindAsync(ct);
        if (game is null)
        {
            return new PowerQuestion(PowerTexts.Question(action), null, label, null, false);
        }

        var title = game.Game.Title;
        if (!game.OwnSession)
        {
            return new PowerQuestion(
                title + " is still running",
                StartedElsewhere(title),
                "Try again",
                game,
                true);
        }

        return new PowerQuestion(
            title + " is still running",
            "It is closed and your progress is saved first.",
            "Close " + title + " first",
            game,
            false);
    }

    /// <summary>
    /// Closes the game found by <paramref name="question"/>, if there is one, then carries out the action.
    /// Returns <c>null</c> when the action went through, otherwise the words that tell you why it did not.
    /// </summary>
    public async Task<string?> RunAsync(
        PowerAction action, PowerQuestion question, Action<string> status, CancellationToken ct)
    {
        var closed = await closer.CloseAsync(question.Game, status, ct);
        if (closed != CloseOutcome.Done)
        {
            return Failure(closed, question.Game?.Game.Title ?? "The game");
        }

        status(PowerTexts.Progress(action));
        return await power.RunAsync(action, ct) ? null : PowerTexts.Failure(action);
    }

    static string Failure(CloseOutcome outcome, string title) =>
        outcome == CloseOutcome.StartedElsewhere
            ? StartedElsewhere(title)
            : title + " did not close. Close it yourself, then try again.";

    static string StartedElsewhere(string title) =>
        title + " was started from Selmenex's Console. Close it there and let it save, then try again.";
}

/// <summary>
/// What the page puts to you about a power action. With no game running there is no message.
/// <c>Blocked</c> means a game is running that this app did not start and cannot close, so the confirm button
/// starts a fresh check instead of shutting the PC down and losing that game's progress.
/// </summary>
public record PowerQuestion(
    string Title, string? Message, string ConfirmLabel, RunningGame? Game, bool Blocked)
{
    public string ConfirmKey => Blocked ? "retry" : "confirm";
}

/// <summary>
/// What each power action is called on its buttons and dialogs. <c>Key</c> names the action for the front end.
/// </summary>
public static class PowerTexts
{
    public static string Key(PowerAction action) => For(action).Key;
    public static string Label(PowerAction action) => For(action).Label;
    public static string Question(PowerAction action) => For(action).Question;
    public static string Failure(PowerAction action) => For(action).Failure;
    public static string Progress(PowerAction action) => For(action).Progress;

    static Words For(PowerAction action) => action switch
    {
        PowerAction.Sleep => new Words(
            "sleep", "Sleep", "Put this PC to sleep?", "This PC could not be put to sleep.", "Going to sleep..."),
        PowerAction.Restart => new Words(
            "restart", "Restart", "Restart this PC?", "This PC could not be restarted.", "Restarting..."),
        _ => new Words(
            "shutdown", "Shut down", "Shut down this PC?", "This PC could not be shut down.", "Shutting down..."),
    };

    sealed record Words(string Key, string Label, string Question, string Failure, string Progress);
}
