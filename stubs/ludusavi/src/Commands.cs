// Stands in for Ludusavi's find, backup and restore commands in API mode. Errors are an "errors" object in the
// report with exit code 1, so LudusaviRunner, which reads only exit code 0, takes them as nothing found.
namespace ZaldeTro.Ludusavi;

public static class Commands
{
    /// <summary>
    /// The known games whose title is the one asked for (with --normalized, also ignoring case, spaces and
    /// punctuation). --backup only asks for a game known to back up: whether its save files are present now
    /// plays no part, so a game whose save is still to be restored is found too. Nothing found is an error.
    /// </summary>
    public static int Find(Arguments arguments, Catalog catalog)
    {
        var found = new Dictionary<string, FoundGame>(StringComparer.Ordinal);
        foreach (var game in catalog.Games.Values)
        {
            double score = arguments.Names.Count == 0 ? 1 : arguments.Names.Max(n => Score(game.Name, n, arguments.Has("--normalized")));
            if (score > 0)
            {
                found[game.Name] = new FoundGame(score);
            }
        }
        return found.Count == 0
            ? Report.Print(new { errors = new { noGamesFound = arguments.Names }, games = found }, ok: false)
            : Report.Print(new { games = found.OrderByDescending(f => f.Value.Score).ToDictionary() }, ok: true);
    }

    /// <summary>
    /// Backs the named games up (all known games when none is named). A game with no save files is left out of
    /// the report; an unknown name or a file that could not be copied is an error.
    /// </summary>
    public static int Backup(Arguments arguments, Catalog catalog)
    {
        var names = arguments.Names.Count > 0 ? arguments.Names : catalog.Games.Keys.ToList();
        if (names.Where(n => !catalog.Games.ContainsKey(n)).ToList() is { Count: > 0 } unknown)
        {
            return Report.Print(new { errors = new { unknownGames = unknown } }, ok: false);
        }

        var games = new Dictionary<string, GameReport>(StringComparer.Ordinal);
        foreach (string name in names.Distinct())
        {
            var files = SaveFiles.Find(catalog.Games[name], catalog.Config);
            if (files.Count > 0)
            {
                games[name] = SimpleBackup.BackUp(arguments.BackupPath, name, files, arguments.Has("--preview"));
            }
        }
        return Finish(games);
    }

    /// <summary>Restores the named games from the backups under --path (all of them when none is named).</summary>
    public static int Restore(Arguments arguments)
    {
        var backups = SimpleBackup.BackedUp(arguments.BackupPath).ToList();
        var names = arguments.Names.Count > 0 ? arguments.Names : backups.Select(b => b.Name).ToList();
        if (names.Where(n => backups.All(b => b.Name != n)).ToList() is { Count: > 0 } unknown)
        {
            return Report.Print(new { errors = new { unknownGames = unknown } }, ok: false);
        }

        var games = names.Distinct().ToDictionary(name => name, name => SimpleBackup.Restore(SimpleBackup.Locate(arguments.BackupPath, name)!));
        return Finish(games);
    }

    private static int Finish(Dictionary<string, GameReport> games)
    {
        var overall = Report.Overall(games.Values);
        return games.Values.Any(g => g.Files.Values.Any(f => f.Failed))
            ? Report.Print(new { errors = new { someGamesFailed = true }, overall, games }, ok: false)
            : Report.Print(new { overall, games }, ok: true);
    }

    private static double Score(string title, string asked, bool normalized) =>
        title == asked ? 1 : normalized && Normalize(asked).Length > 0 && Normalize(title) == Normalize(asked) ? 0.9 : 0;

    private static string Normalize(string title) => string.Concat(title.Where(char.IsLetterOrDigit)).ToLowerInvariant();
}
