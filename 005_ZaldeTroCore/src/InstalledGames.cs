namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

/// <summary>
/// What the host has installed, with how long this profile has played each.
/// </summary>
public sealed class InstalledGames(SettingsStore settings, GameLibrary library, ProfilePlayHistory history)
{
    /// <summary>The games found in the configured game folders.</summary>
    public async Task<IReadOnlyList<Game>> ListAsync(CancellationToken ct)
    {
        AppSettings current = await settings.LoadAsync(ct);
        return await library.ScanAsync(current.GameFolders, ct);
    }

    /// <summary>
    /// Installed games with this profile's play record next to each.
    /// </summary>
    /// <param name="profileId">Null when no profile is signed in; then no game has a play record.</param>
    public async Task<IReadOnlyList<PlayedGame>> ListPlayedAsync(string? profileId, CancellationToken ct)
    {
        IReadOnlyList<Game> games = await ListAsync(ct);
        IReadOnlyDictionary<string, GamePlay> plays = profileId is null
            ? new Dictionary<string, GamePlay>()
            : await history.GetAsync(profileId, ct);

        return games.Select(g => new PlayedGame(g, plays.GetValueOrDefault(g.Id))).ToList();
    }

    /// <summary>
    /// The most recently played, then alphabetical.
    /// </summary>
    /// <remarks>
    /// Titles, not ids, break ties. Never played sort together at the back.
    /// </remarks>
    public static IReadOnlyList<PlayedGame> MostRecent(IEnumerable<PlayedGame> games, int count) =>
        games.OrderByDescending(g => g.Play?.LastPlayed ?? DateTimeOffset.MinValue)
            .ThenBy(g => g.Game.Title, StringComparer.OrdinalIgnoreCase)
            .Take(count)
            .ToList();
}
