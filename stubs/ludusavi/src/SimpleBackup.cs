// Stands in for Ludusavi's "simple" backup format: <path>/<game name>/mapping.yaml and the files under one
// folder per drive (drive-0 for "/", drive-C for "C:"), each at its path on that drive.
namespace ZaldeTro.Ludusavi;

public static class SimpleBackup
{
    /// <summary>Backs the files up into the game's folder under path, replacing what was there; a preview only reports.</summary>
    public static GameReport BackUp(string path, string name, IReadOnlyCollection<string> files, bool preview)
    {
        string folder = Path.Combine(path, SafeName(name));
        var before = Stored(folder).ToDictionary(s => s.Live, s => s.File, StringComparer.Ordinal);
        var changes = files.ToDictionary(live => live, live => before.TryGetValue(live, out var old) ? Compare(live, old) : "New");
        var report = new SortedDictionary<string, FileReport>(StringComparer.Ordinal);
        if (!preview && Directory.Exists(folder))
        {
            Directory.Delete(folder, recursive: true);
        }
        if (!preview)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, "mapping.yaml"), [
                $"name: {Yaml.Quote(name)}",
                "drives:",
                .. files.Select(f => Drive(f)).Distinct().Order().Select(d => $"  {d.Folder}: {Yaml.Quote(d.Prefix)}"),
            ]);
        }
        foreach (string live in files)
        {
            report[live] = preview ? new FileReport(Size(live), changes[live]) : Copy(live, StoredPath(folder, live), changes[live]);
        }
        return new GameReport("Processed", GameChange(changes.Values, before.Keys.Any(k => !changes.ContainsKey(k))), report);
    }

    /// <summary>Puts every file of the game's backup folder back where it came from.</summary>
    public static GameReport Restore(string folder)
    {
        var report = new SortedDictionary<string, FileReport>(StringComparer.Ordinal);
        foreach (var (live, file) in Stored(folder))
        {
            string change = File.Exists(live) ? Compare(file, live) : "New";
            // A drive of another system (C: on Linux, / on Windows) has nowhere to go.
            report[live] = OperatingSystem.IsWindows() == live.StartsWith('/')
                ? new FileReport(Size(file), change, Failed: true)
                : change == "Same" ? new FileReport(Size(file), change) : Copy(file, live, change);
        }
        return new GameReport("Processed", GameChange(report.Values.Select(f => f.Change), extraBefore: false), report);
    }

    /// <summary>The backup folder under path whose mapping.yaml names the game.</summary>
    public static string? Locate(string path, string name) => BackedUp(path).FirstOrDefault(g => g.Name == name).Folder;

    /// <summary>Every game backed up under path.</summary>
    public static IEnumerable<(string Name, string Folder)> BackedUp(string path) =>
        !Directory.Exists(path) ? [] :
        from folder in Directory.EnumerateDirectories(path).Order(StringComparer.Ordinal)
        let name = Mapping(folder)?.ValueOf("name")
        where name is not null
        select (name, folder);

    /// <summary>The game's folder name: characters a Windows file name cannot hold become _.</summary>
    private static string SafeName(string name) =>
        string.Concat(name.Select(c => c is '\\' or '/' or ':' or '*' or '?' or '"' or '<' or '>' or '|' || char.IsControl(c) ? '_' : c));

    private static (string Folder, string Prefix) Drive(string live) =>
        live.Length > 1 && live[1] == ':' ? ($"drive-{char.ToUpperInvariant(live[0])}", live[..2].ToUpperInvariant()) : ("drive-0", "");

    private static string StoredPath(string folder, string live) =>
        Path.Combine(folder, Drive(live).Folder, live[Drive(live).Prefix.Length..].TrimStart('/'));

    /// <summary>Each backed-up file with the live path it belongs at, by the drives mapping.yaml records.</summary>
    private static IEnumerable<(string Live, string File)> Stored(string folder)
    {
        var drives = Mapping(folder)?.Children.GetValueOrDefault("drives");
        if (drives is null)
        {
            return [];
        }
        return from drive in drives.Children
               let root = Path.Combine(folder, drive.Key)
               where Directory.Exists(root)
               from file in Directory.EnumerateFiles(root, "*", new EnumerationOptions { RecurseSubdirectories = true, AttributesToSkip = 0 })
               select ($"{drive.Value.Value}/{SaveFiles.Slashes(Path.GetRelativePath(root, file))}", file);
    }

    private static YamlNode? Mapping(string folder)
    {
        string file = Path.Combine(folder, "mapping.yaml");
        return File.Exists(file) ? Yaml.Read(File.ReadLines(file)) : null;
    }

    private static FileReport Copy(string from, string to, string change)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to)!);
            File.Copy(from, to, overwrite: true);
            return new FileReport(Size(to), change);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"error: cannot copy {from} to {to}: {e.Message}");
            return new FileReport(Size(from), change, Failed: true);
        }
    }

    /// <summary>"New" when every file is new, "Same" when every file is unchanged and none went away, else "Different".</summary>
    private static string GameChange(IEnumerable<string> changes, bool extraBefore)
    {
        var all = changes.ToList();
        return all.Count > 0 && all.All(c => c == "New") ? "New"
            : !extraBefore && all.All(c => c == "Same") ? "Same" : "Different";
    }

    private static string Compare(string a, string b)
    {
        try
        {
            return new FileInfo(a).Length == new FileInfo(b).Length && File.ReadAllBytes(a).AsSpan().SequenceEqual(File.ReadAllBytes(b))
                ? "Same" : "Different";
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return "Different";
        }
    }

    private static long Size(string file)
    {
        try
        {
            return new FileInfo(file).Length;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return 0;
        }
    }
}
