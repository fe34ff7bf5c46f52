using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed class GamePlayer
{
    private readonly GameLauncher launcher;
    private readonly IGameWindows windows;
    private readonly GroupStart groups;

    public GamePlayer(GameLauncher launcher, IGameWindows windows, GroupStart groups)
    {
        this.launcher = launcher;
        this.windows = windows;
        this.groups = groups;
    }

    /// <summary>Whether the game is already running.</summary>
    public Task<bool> IsRunningAsync(Game game, CancellationToken ct)
        => windows.IsRunningAsync(game, ct);

    /// <summary>Plays the game alone under the given profile.</summary>
    public Task<LaunchResult> PlayAsync(Game game, string profileId, CancellationToken ct)
        => launcher.LaunchAsync(game, profileId, ct);

    /// <summary>
    /// Plays the game together as a group. With fewer than two players there is
    /// nobody to share with, so it is played alone.
    /// </summary>
    public async Task<LaunchResult> PlayAsync(Game game, string profileId, IReadOnlyList<string> players, CancellationToken ct)
    {
        if (players.Count < 2)
        {
            return await launcher.LaunchAsync(game, profileId, ct);
        }

        var group = await groups.PrepareAsync(game, players, ct);
        if (group.Value is null)
        {
            return new LaunchResult(null, group.Error);
        }

        return await launcher.LaunchAsync(new GameLaunch(game, profileId, group.Value.Id, players), ct);
    }

    /// <summary>Brings the game forward when it is already running rather than starting it again.</summary>
    public Task<bool> ContinueAsync(Game game, CancellationToken ct) => windows.FocusAsync(game, ct);

    /// <summary>
    /// Brings the game forward, or returns a line explaining why it could not be, for
    /// a screen to show when someone asks to continue a game it cannot find.
    /// </summary>
    public async Task<string?> ContinueOrExplainAsync(Game game, string title, CancellationToken ct)
        => await ContinueAsync(game, ct) ? null : PlayStateText.NoWindow(title);
}
