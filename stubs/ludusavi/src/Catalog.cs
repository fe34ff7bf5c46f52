// Stands in for Ludusavi's config and manifest: config.yaml as LudusaviConfig writes it (JSON), and the
// games of manifest.yaml, extended or overridden by the config's custom games.
using System.Text.Json;

namespace ZaldeTro.Ludusavi;

/// <summary>config.yaml: the roots games are installed under, custom games, and whether the manifest is used.</summary>
public sealed record Config(List<Root>? Roots, List<CustomGame>? CustomGames, ManifestSwitch? Manifest)
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web);
    private static readonly Config Empty = new(null, null, null);

    public static Config Read(string folder)
    {
        string file = Path.Combine(folder, "config.yaml");
        try
        {
            return File.Exists(file) ? JsonSerializer.Deserialize<Config>(File.ReadAllText(file), Options) ?? Empty : Empty;
        }
        catch (Exception e) when (e is JsonException or IOException or UnauthorizedAccessException)
        {
            throw new StubException($"cannot read the config {file}: {e.Message}");
        }
    }
}

public sealed record Root(string Path, string? Store);

/// <summary>A game of the config's own: "override" replaces the manifest's entry, "extend" adds to it.</summary>
public sealed record CustomGame(string Name, string? Integration, List<string>? Files, List<string>? InstallDir);

public sealed record ManifestSwitch(bool Enable = true);

/// <summary>One game as the stand-in knows it: where its saves are and what its install folders are called.</summary>
public sealed record GameEntry(string Name, IReadOnlyList<string> Files, IReadOnlyList<string> InstallDirs);

public sealed class Catalog(Config config, IReadOnlyDictionary<string, GameEntry> games)
{
    public Config Config => config;
    public IReadOnlyDictionary<string, GameEntry> Games => games;

    public static Catalog Load(string configFolder)
    {
        var config = Config.Read(configFolder);
        var games = new Dictionary<string, GameEntry>(StringComparer.Ordinal);
        if (config.Manifest?.Enable != false)
        {
            foreach (var game in Manifest(configFolder))
            {
                games[game.Name] = game;
            }
        }
        foreach (var custom in config.CustomGames ?? [])
        {
            List<string> files = custom.Files ?? [], dirs = custom.InstallDir ?? [];
            games[custom.Name] = custom.Integration == "extend" && games.TryGetValue(custom.Name, out var known)
                ? known with { Files = [.. known.Files, .. files], InstallDirs = [.. known.InstallDirs, .. dirs] }
                : new GameEntry(custom.Name, files, dirs);
        }
        return new Catalog(config, games);
    }

    /// <summary>The manifest copied beside the config (as LudusaviConfig does), else the one beside this program.</summary>
    private static IEnumerable<GameEntry> Manifest(string configFolder)
    {
        string? file = new[] { Path.Combine(configFolder, "manifest.yaml"), Path.Combine(AppContext.BaseDirectory, "manifest.yaml") }
            .FirstOrDefault(File.Exists);
        if (file is null)
        {
            return [];
        }
        var root = Yaml.Read(File.ReadLines(file));
        return root.Children.Select(game => new GameEntry(game.Key, game.Value.KeysOf("files"), game.Value.KeysOf("installDir"))).ToList();
    }
}
