// Stands in for Ludusavi's scan: a game's manifest paths, placeholders filled in, turned into the files that
// exist now.
namespace ZaldeTro.Ludusavi;

public static class SaveFiles
{
    private static readonly EnumerationOptions Everything = new()
    {
        AttributesToSkip = 0, // dot files are "hidden" on Unix, and saves
        IgnoreInaccessible = true,
        MatchType = MatchType.Simple,
    };

    /// <summary>Every file the game's paths name, as full paths with forward slashes, sorted.</summary>
    public static SortedSet<string> Find(GameEntry game, Config config)
    {
        var found = new SortedSet<string>(StringComparer.Ordinal);
        foreach (string path in game.Files.SelectMany(template => Expand(template, game, config)))
        {
            found.UnionWith(FilesAt(path).Select(Slashes));
        }
        return found;
    }

    public static string Slashes(string path) => path.Replace('\\', '/');

    /// <summary>The paths a template stands for: one per install found for &lt;base&gt;, none while a placeholder is left.</summary>
    private static IEnumerable<string> Expand(string template, GameEntry game, Config config)
    {
        string home = Slashes(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        string path = Slashes(template)
            .Replace("<home>", home)
            .Replace("<xdgData>", Slashes(Environment.GetEnvironmentVariable("XDG_DATA_HOME") ?? home + "/.local/share"))
            .Replace("<xdgConfig>", Slashes(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? home + "/.config"))
            .Replace("<osUserName>", Environment.UserName)
            .Replace("<storeUserId>", "*");
        IEnumerable<string> paths = path.Contains("<base>") || path.Contains("<root>") || path.Contains("<game>")
            ? Installs(game, config).Select(install => path
                .Replace("<base>", $"{install.Root}/{install.Dir}").Replace("<root>", install.Root).Replace("<game>", install.Dir))
            : [path];
        return paths.Where(p => !p.Contains('<')).SelectMany(Glob);
    }

    /// <summary>The game's install folders: a root of the config holding one of its installDir names.</summary>
    private static IEnumerable<(string Root, string Dir)> Installs(GameEntry game, Config config) =>
        from root in config.Roots ?? []
        from dir in game.InstallDirs
        let rootPath = Slashes(root.Path).TrimEnd('/')
        where Directory.Exists($"{rootPath}/{dir}")
        select (rootPath, dir);

    /// <summary>Paths with * or ? in a part, matched against what is there.</summary>
    private static IEnumerable<string> Glob(string path)
    {
        if (path.IndexOfAny(['*', '?']) < 0)
        {
            return [path];
        }
        string[] parts = path.Split('/');
        IEnumerable<string> matches = [parts[0] + "/"];
        foreach (string part in parts.Skip(1).Where(p => p.Length > 0))
        {
            matches = part.IndexOfAny(['*', '?']) < 0
                ? matches.Select(m => Path.Combine(m, part))
                : matches.Where(Directory.Exists).SelectMany(m => Directory.EnumerateFileSystemEntries(m, part, Everything));
        }
        return matches.ToList();
    }

    private static IEnumerable<string> FilesAt(string path)
    {
        try
        {
            return File.Exists(path) ? [path]
                : Directory.Exists(path) ? Directory.EnumerateFiles(path, "*", new EnumerationOptions
                {
                    AttributesToSkip = 0, IgnoreInaccessible = true, RecurseSubdirectories = true,
                }).ToList()
                : [];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }
}
