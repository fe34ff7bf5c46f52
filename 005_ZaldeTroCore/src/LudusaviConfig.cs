using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>
/// Writes the config Ludusavi runs with, in a folder of the app's own, with a copy of Ludusavi's manifest
/// beside it.
///
/// A game Ludusavi found extends its manifest entry with the folder the game is installed in. A game the
/// player gave a save folder for gets an entry of its own that overrides the manifest, listing just that
/// folder. Cloud sync is always switched off.
/// </summary>
public sealed class LudusaviConfig
{
    /// <summary>Cloud sync turned off.</summary>
    private static readonly object Cloud = new { synchronize = false };
    private AppDataPaths paths;
    private LudusaviLocation location;

    public LudusaviConfig(AppDataPaths paths, LudusaviLocation location)
    {
        this.paths = paths;
        this.location = location;
    }

    /// <summary>The config for finding a game: no entries of its own, cloud sync off.</summary>
    public Task<string> ForFindAsync(CancellationToken ct) => WriteAsync(new { cloud = Cloud }, ct);

    /// <summary>
    /// Writes the config for one game: where its saves are, either as an extension of Ludusavi's own entry
    /// or as a custom entry that replaces it.
    /// </summary>
    public Task<string> ForGameAsync(Game game, SaveSource source, CancellationToken ct) =>
        WriteAsync(source.IsCustom ? CustomFolder(source) : ExtendManifest(game, source), ct);

    /// <summary>
    /// Extends Ludusavi's own entry for the game with the name of the folder it is installed in, and adds the
    /// folder above it as a root, so Ludusavi can match the install.
    /// </summary>
    private static object ExtendManifest(Game game, SaveSource source) => new
    {
        // The folder the game is installed under, as a root of Ludusavi's "other" store.
        roots = new[] { new { path = Slashes(Path.GetDirectoryName(game.Folder) ?? game.Folder), store = "other" } },
        customGames = new[] { new { name = source.ManifestName, integration = "extend", files = Array.Empty<string>(), installDir = new[] { Path.GetFileName(game.Folder)! } } },
        cloud = Cloud,
    };

    /// <summary>
    /// A custom folder overrides any manifest entry of the same name with just its own paths, and the
    /// manifest is switched off so nothing else is picked up with it.
    /// </summary>
    private static object CustomFolder(SaveSource source) => new
    {
        manifest = new { enable = false },
        customGames = new[] { new { name = source.ManifestName, integration = "override", files = source.Paths.Select(Slashes).ToArray() } },
        cloud = Cloud,
    };

    private async Task<string> WriteAsync(object config, CancellationToken ct)
    {
        string folder = paths.LudusaviConfigFolder;
        Directory.CreateDirectory(folder);
        // Ludusavi's manifest, copied beside the config whenever it is missing or its size differs from the bundled one.
        var manifest = Path.Combine(folder, "manifest.yaml");
        if (File.Exists(location.Manifest) && (!File.Exists(manifest) ||
            new FileInfo(manifest).Length != new FileInfo(location.Manifest).Length))
        {
            File.Copy(location.Manifest, manifest, overwrite: true);
        }

        await File.WriteAllTextAsync(Path.Combine(folder, "config.yaml"), JsonSerializer.Serialize(config), ct);
        return folder;
    }

    /// <summary>Forward slashes, whatever the operating system.</summary>
    private static string Slashes(string path) => path.Replace('\\', '/');
}
