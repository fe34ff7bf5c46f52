/*
 * Builds Home's game cards from the games played under the seated host's id, which is null when no
 * host is seated; the full list and the recent list share one card builder.
 */
using Avalonia.Media.Imaging;
using ZaldeTro.Core;
using ZaldeTro.Ui;
using System.Windows.Input;

namespace ZaldeTro.Cartridge.Services;

/// <summary>Turns the catalogue into the cards Home shows. The covers decode off
/// the dispatcher.</summary>
public sealed class GameCatalog
{
    private readonly InstalledGames _games;
    private readonly CoverLoader _covers;
    private readonly PlayerRoster _players;

    public GameCatalog(InstalledGames games, CoverLoader covers, PlayerRoster players)
    {
        _games = games;
        _covers = covers;
        _players = players;
    }

    public async Task<IReadOnlyList<GameCard>> LoadAsync(ICommand open, CancellationToken ct)
    {
        var played = await _games.ListPlayedAsync(_players.Host?.Id, ct);
        return await CardsAsync(played, open, ct);
    }

    public async Task<IReadOnlyList<GameCard>> RecentAsync(ICommand open, int count, CancellationToken ct)
    {
        var played = await _games.ListPlayedAsync(_players.Host?.Id, ct);
        // MostRecent trims the list to count before any cover is loaded, so only those covers are
        // decoded.
        return await CardsAsync(InstalledGames.MostRecent(played, count), open, ct);
    }

    /// <summary>
    /// Cover decoding and status text run inside Task.Run on a thread-pool thread, and every card
    /// gets the same open command.
    /// </summary>
    private Task<IReadOnlyList<GameCard>> CardsAsync(IEnumerable<PlayedGame> played, ICommand open, CancellationToken ct)
        => Task.Run<IReadOnlyList<GameCard>>(() => played
            .Select(p => new GameCard(p.Game, _covers.Load(p.Game.CoverPath), open, PlaytimeText.Status(p.Play)))
            .ToList(), ct);

}
