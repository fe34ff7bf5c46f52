using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// How a game has been played, drawn from the play history of the host profile.
/// </summary>
public sealed class GameStats
{
    private readonly ProfilePlayHistory history;
    private readonly PlayerRoster players;

    public GameStats(ProfilePlayHistory history, PlayerRoster players)
    {
        this.history = history;
        this.players = players;
    }

    /// <summary>How the host profile has played a game, or null when unknown.</summary>
    public async Task<GamePlay?> OfAsync(string gameId, CancellationToken ct)
    {
        var signedIn = players.Host;
        if (signedIn is null)
        {
            return null;
        }

        var all = await history.GetAsync(signedIn.Id, ct);
        return all.TryGetValue(gameId, out var play) ? play : null;
    }
}
public record PlayedGame(Game Game, GamePlay Play);
