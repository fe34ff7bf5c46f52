/*
 * Starts a game's program and wraps it with hooks and play-time recording. Before-hooks run first,
 * one at a time in order. The after-hooks run whatever happens next and get the session, or null
 * when the start failed.
 */
using System.ComponentModel;

namespace ZaldeTro.Core;

public sealed class GameLauncher(IProcessRunner runner, IClock clock, PlayHistoryStore history,
    IEnumerable<IGameLaunchHook> hooks)
{
    public Task<LaunchResult> LaunchAsync(Game game, string profileId, CancellationToken ct) =>
        LaunchAsync(new GameLaunch(game, profileId), ct);

    public async Task<LaunchResult> LaunchAsync(GameLaunch launch, CancellationToken ct)
    {
        foreach (var hook in hooks)
            await hook.BeforeLaunchAsync(launch, ct);
        GameSession? session = null;
        try
        {
            session = await RunAsync(launch, ct);
        }
        finally
        {
            // Runs even when the launch threw or was cancelled, with no token so cleanup can
            // finish; a throwing before-hook means this never runs.
            foreach (var hook in hooks)
                await hook.AfterExitAsync(launch, session, CancellationToken.None);
        }
        return session is null
            ? new(null, $"{launch.Game.Title} could not be started.")
            : new(session, null);
    }

    private async Task<GameSession?> RunAsync(GameLaunch launch, CancellationToken ct)
    {
        var game = launch.Game;
        var start = clock.UtcNow;
        try
        {
            // Timing spans the awaited run; a failed start returns null and records no play time
            // for anyone.
            await runner.RunAsync(game.Executable, CommandLine.Split(game.LaunchOptions),
                game.Folder, ct);
        }
        catch (Win32Exception) { return null; }
        catch (IOException) { return null; }
        catch (InvalidOperationException) { return null; }
        var end = clock.UtcNow;
        var session = new GameSession(game.Id, start, end, end - start);
        foreach (var person in launch.Everyone)
            await history.RecordAsync(person, session, ct);
        return session;
    }
}
