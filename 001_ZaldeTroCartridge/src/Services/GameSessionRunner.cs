/*
 * Runs one game session for the current player group: the window is minimized, the game is played
 * under the host's profile with every member's id, and the window may be restored afterwards.
 * Current, CurrentGroup and Work record the last session started so other code can see what runs
 * and await its end.
 */
using ZaldeTro.Core;

namespace ZaldeTro.Cartridge.Services;

/// <summary>Runs a game with the window minimized, restoring it afterwards when the
/// settings ask for it. The cartridge's answer to <see cref="IOwnGameSession"/>.</summary>
public sealed class GameSessionRunner : IOwnGameSession
{
    private readonly GamePlayer _player;
    private readonly IWindowController _window;
    private readonly PlayerRoster _players;
    private readonly SettingsStore _settings;

    public GameSessionRunner(GamePlayer player, IWindowController window, PlayerRoster players, SettingsStore settings)
    {
        _player = player;
        _window = window;
        _players = players;
        _settings = settings;
        Work = Task.CompletedTask;
    }

    /// <summary>The game last started.</summary>
    public Game? Current { get; private set; }

    /// <summary>The players it was started for.</summary>
    public PlayerGroup? CurrentGroup { get; private set; }

    /// <summary>Completes when the last started session ends.</summary>
    public Task Work { get; private set; }

    public Task<bool> IsRunningAsync(Game game, CancellationToken ct) => _player.IsRunningAsync(game, ct);

    public Task<string?> ContinueOrExplainAsync(Game game, string title, CancellationToken ct)
        => _player.ContinueOrExplainAsync(game, title, ct);

    public async Task<LaunchResult?> RunAsync(Game game, CancellationToken ct)
    {
        var group = _players.Group;
        // With no group or no host seated, nothing starts, null is returned, and Current,
        // CurrentGroup and Work keep their earlier values.
        if (group?.Host is not { } host) return null;

        var everyone = group.Members.Select(m => m.Id).ToList();
        var session = SessionAsync(game, host.Id, everyone, ct);
        Current = game;
        CurrentGroup = group;
        // WhenAny makes Work complete when the session ends, even when the session faults or is
        // cancelled.
        Work = Task.WhenAny(session);
        return await session;
    }

    private async Task<LaunchResult> SessionAsync(Game game, string profileId, IReadOnlyList<string> everyone, CancellationToken ct)
    {
        _window.Minimize();
        try { return await _player.PlayAsync(game, profileId, everyone, ct); }
        finally
        {
            // The finally runs after success, failure or cancellation; settings load with
            // CancellationToken.None so a cancelled session still reaches the restore check.
            if ((await _settings.LoadAsync(CancellationToken.None)).ReturnToCartridgeAfterGame)
                _window.Restore();
        }
    }
}
