/*
 * Builds the game list from the immediate subfolders of each configured root. Overrides are loaded
 * once, then the scan runs on a worker thread. Each folder with a usable program becomes a Game,
 * gets an id unique across the whole scan, and has any saved override applied by that id. The
 * result is sorted by title.
 */
using System.IO;

namespace ZaldeTro.Core;

public sealed class GameLibrary(CoverCache covers, GameOverrideStore overrides)
{
    public async Task<IReadOnlyList<Game>> ScanAsync(IReadOnlyList<string> gameFolders,
        CancellationToken ct)
    {
        var changes = await overrides.GetAsync(ct);
        return await Task.Run(() => Scan(gameFolders, changes, ct), ct);
    }

    private List<Game> Scan(IReadOnlyList<string> gameFolders,
        IReadOnlyDictionary<string, GameOverride> changes, CancellationToken ct)
    {
        var games = new List<Game>();
        var ids = new HashSet<string>();
        foreach (var root in gameFolders)
            foreach (var folder in Subfolders(root))
            {
                ct.ThrowIfCancellationRequested();
                // Subfolders arrive sorted, so the order in which ids are claimed does not depend
                // on file-system order and stays the same from scan to scan.
                var game = Read(folder, ids);
                if (game is null) continue;
                if (changes.TryGetValue(game.Id, out var change)) game = change.ApplyTo(game);
                ids.Add(game.Id);
                games.Add(game);
            }
        return games.OrderBy(g => g.Title, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    private Game? Read(string folder, HashSet<string> ids)
    {
        var folderName = Path.GetFileName(folder);
        var title = TitleCleaner.Clean(folderName);
        var executable = ExecutableChooser.Choose(folder, title);
        if (executable is null) return null;
        var slug = Slug.From(folderName, Slug.MaxLength);
        // A folder name with nothing usable for a slug falls back to "game"; ids holds every id
        // already taken in this scan.
        var id = Slug.Unique(slug.Length == 0 ? "game" : slug, ids);
        var cover = FindCover(folder) ?? covers.Find(id);
        return new(id, title, folder, executable, cover);
    }

    private static readonly string[] CoverNames =
        ["cover.jpg", "cover.jpeg", "cover.png", "cover.webp"];

    private static IEnumerable<string> Subfolders(string root)
    {
        try
        {
            return Directory.EnumerateDirectories(root)
                .Where(d => !new DirectoryInfo(d).Attributes.HasFlag(FileAttributes.ReparsePoint))
                .Order(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    private static string? FindCover(string folder)
    {
        try
        {
            // Takes the first matching file in enumeration order, so with several cover files the
            // order of CoverNames does not decide which one wins.
            return Directory.EnumerateFiles(folder)
                .FirstOrDefault(f => CoverNames.Contains(Path.GetFileName(f), StringComparer.OrdinalIgnoreCase));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
