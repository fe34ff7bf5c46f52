namespace ZaldeTro.Core;

/// <summary>
/// Closes the game the person is playing so they can turn to another. It waits for
/// the game to close and for the session's remaining work, such as saving progress,
/// to finish.
/// </summary>
public sealed class GameCloser
{
    public static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(20);
    private readonly IOwnGameSession session;
    private readonly IGameWindows windows;
    private readonly InstalledGames games;

    public GameCloser(IOwnGameSession session, IGameWindows windows, InstalledGames games)
    {
        this.session = session;
        this.windows = windows;
        this.games = games;
    }

    /// <summary>
    /// The game to close: our own when we are playing it, otherwise the first installed
    /// game that is running. Null when none is running.
    /// </summary>
    public async Task<RunningGame?> FindAsync(CancellationToken ct)
    {
        var own = session.Current;
        if (own is not null && await windows.IsRunningAsync(own, ct))
        {
            return new RunningGame(own, true);
        }

        foreach (var game in await games.ListAsync(ct))
        {
            if (await windows.IsRunningAsync(game, ct))
            {
                return new RunningGame(game, false);
            }
        }

        return null;
    }

    /// <summary>Closes the game and waits for the session's work to finish.</summary>
    public async Task<CloseOutcome> CloseAsync(RunningGame? running, Action<string> status, CancellationToken ct)
    {
        if (running is not null && !running.OwnSession)
        {
            return CloseOutcome.StartedElsewhere;
        }

        if (running is not null)
        {
            status($"Closing {running.Game.Title}...");
            if (!await windows.CloseAsync(running.Game, CloseTimeout, ct))
            {
                return CloseOutcome.WillNotClose;
            }
        }

        if (!session.Work.IsCompleted)
        {
            status("Saving your progress...");
        }

        await session.Work.WaitAsync(ct);
        return CloseOutcome.Done;
    }
}
public record RunningGame(Game Game, bool OwnSession);
