/*
 * Picks the program to start for a game folder. Candidates gathers .exe files up to four folder
 * levels down, skipping links and dropping installers, crash reporters and redistributables,
 * matched either by file name or by a helper folder anywhere on the path. Choose sorts what is
 * left by Score, then shallower location, then larger file, then path. It returns the first, or
 * null when nothing is left.
 */
using System.Text.RegularExpressions;

namespace ZaldeTro.Core;

public static partial class ExecutableChooser
{
    private const int MaxDepth = 4;

    public static string? Choose(string folder, string title)
    {
        // Example: if no candidate scores, an exe in the folder itself beats one in bin/, and at
        // equal depth the bigger file wins; the final path comparison makes ties come out the same
        // on every run.
        return Candidates(folder)
            .OrderByDescending(path => Score(folder, title, path))
            .ThenBy(path => Depth(folder, path))
            .ThenByDescending(path => Size(path))
            .ThenBy(path => path, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
    }

    public static IReadOnlyList<string> Candidates(string folder)
    {
        try
        {
            var options = new EnumerationOptions
            {
                RecurseSubdirectories = true,
                MaxRecursionDepth = MaxDepth,
                AttributesToSkip = FileAttributes.ReparsePoint,
                IgnoreInaccessible = true
            };
            // An IO or access failure while listing gives an empty list rather than a partial one,
            // and Choose then returns null.
            return Directory.EnumerateFiles(folder, "*.exe", options)
                .Where(path => !HelperName().IsMatch(Path.GetFileNameWithoutExtension(path)) &&
                               !InHelperFolder(folder, path))
                .ToList();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    // Scoring only happens after helpers have already been removed.
    internal static int Score(string folder, string title, string path)
    {
        var name = Path.GetFileNameWithoutExtension(path);
        var root = Depth(folder, path) == 0;
        // Both sides are lowercased and stripped to letters and digits, so "Hollow_Knight" against
        // the title "Hollow Knight" becomes "hollowknight" twice and scores 300.
        var titleName = TitleScore(Normalize(name), Normalize(title));
        var shipping = name.EndsWith("-Win64-Shipping", StringComparison.OrdinalIgnoreCase) ? 150 : 0;
        // The best single signal wins, not a sum: a root "Launcher.exe" gets 250 and beats a
        // partial title match (180) or a Shipping build (150), but loses to an exact title match
        // (300).
        return Math.Max(Math.Max(titleName, shipping), root ? RootScore(name) : 0);
    }

    private static int TitleScore(string name, string game)
    {
        if (name == game && game.Length > 2) return 300;
        return game.Length > 4 && name.Length > 4 && (game.Contains(name) || name.Contains(game)) ? 180 : 0;
    }

    private static int RootScore(string name) => name.ToLowerInvariant() switch
    {
        "launcher" => 250,
        "game" => 100,
        _ => 0
    };

    private static readonly string[] HelperFolders =
        ["redist", "_redist", "_commonredist", "support", "directx", "uninstall", "installer",
         "installers", "redistributable", "redistributables", "vcredist", "__installer"];

    private static bool InHelperFolder(string folder, string path) =>
        Path.GetRelativePath(folder, path).Split(Path.DirectorySeparatorChar)
            .SkipLast(1).Any(part => HelperFolders.Contains(part, StringComparer.OrdinalIgnoreCase));

    private static int Depth(string folder, string path) =>
        Path.GetRelativePath(folder, path).Count(c => c == Path.DirectorySeparatorChar);

    private static long Size(string path)
    {
        try { return new FileInfo(path).Length; }
        catch (IOException) { return 0; }
    }

    private static string Normalize(string value) => NonLetters().Replace(value.ToLowerInvariant(), string.Empty);

    [GeneratedRegex(@"^(unins\d*|setup|language[_-]setup|install|uninstall|dxwebsetup|dxsetup|quicksfv|vc[_-]?redist.*|crs[-_].*|crashreport.*|crashhandler.*|crashpad[_-]handler|unitycrash.*|ue.*crash.*|bugreport.*|cefsubprocess.*|.*[.]browsersubprocess|createdump|dotnet)$", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex HelperName();

    [GeneratedRegex(@"[^\p{L}\p{N}]", RegexOptions.None, 1000)]
    private static partial Regex NonLetters();
}
