using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>
/// Finding a game's save and backing it up and restoring all go through Ludusavi's command line, in API
/// mode, whose JSON output is read by LudusaviOutput.
/// </summary>
public sealed class LudusaviRunner : ILudusavi
{
    private readonly LudusaviLocation location;
    private readonly LudusaviConfig config;
    private readonly IProcessRunner runner;

    /// <summary>Requests run one at a time.</summary>
    private readonly ZaldeTro.Contracts.OneAtATime _one = new();

    public LudusaviRunner(LudusaviLocation location, LudusaviConfig config, IProcessRunner runner)
    {
        this.location = location;
        this.config = config;
        this.runner = runner;
    }

    public bool IsAvailable => location.IsAvailable;

    /// <summary>
    /// Looks the game up and reports where its save is, or null. A game the player set a folder for is not
    /// looked up: that folder is its save.
    /// </summary>
    public Task<SaveSource?> FindAsync(Game game, CancellationToken ct) =>
        !IsAvailable ? Task.FromResult<SaveSource?>(null) : _one.RunAsync(() => FindNowAsync(game, ct), ct);

    public Task<BackupOutcome> BackupAsync(Game game, SaveSource source, string folder, CancellationToken ct) =>
        _one.RunAsync(() => BackupNowAsync(game, source, folder, ct), ct);

    /// <summary>Restores the game's backup from the given folder onto the live save.</summary>
    public Task<bool> RestoreAsync(Game game, SaveSource source, string folder, CancellationToken ct) =>
        _one.RunAsync(() => RestoreNowAsync(game, source, folder, ct), ct);

    private async Task<SaveSource?> FindNowAsync(Game game, CancellationToken ct)
    {
        // A game the player set a folder for is recorded under a name of its own, with that folder as its save.
        if (game.SaveFolder is { } folder)
        {
            return new SaveSource(CustomName(game), [folder], IsCustom: true);
        }

        // Ludusavi looks the title up among the games it knows.
        string configFolder = await config.ForFindAsync(ct);
        string output = await RunAsync(configFolder, ["find", "--api", "--normalized", "--backup", game.Title], ct);
        if (LudusaviOutput.FoundGame(output) is not { } name)
        {
            return null;
        }

        var source = new SaveSource(name, Array.Empty<string>(), IsCustom: false);
        // A preview backup under the recognised name lists the save's files without copying anything.
        configFolder = await config.ForGameAsync(game, source, ct);
        output = await RunAsync(configFolder, ["backup", "--preview", "--api", "--path", PreviewFolder(), name], ct);
        return source with { Paths = LudusaviOutput.Files(output, name) ?? Array.Empty<string>() };
    }

    private async Task<BackupOutcome> BackupNowAsync(Game game, SaveSource source, string folder, CancellationToken ct)
    {
        string configFolder = await config.ForGameAsync(game, source, ct);
        string output = await RunAsync(configFolder, ["backup", "--api", "--force", "--no-cloud-sync", "--format", "simple", "--path", folder, source.ManifestName], ct);
        // A failed request answers nothing; an answer that lists nothing is a backup that had nothing to save.
        if (LudusaviOutput.Files(output, source.ManifestName) is not { } files)
        {
            return BackupOutcome.Failed;
        }
        if (files.Count == 0)
        {
            return BackupOutcome.NothingToBackUp;
        }
        return LudusaviOutput.Processed(output, source.ManifestName) ? BackupOutcome.Done : BackupOutcome.Failed;
    }

    private async Task<bool> RestoreNowAsync(Game game, SaveSource source, string folder, CancellationToken ct)
    {
        string configFolder = await config.ForGameAsync(game, source, ct);
        string output = await RunAsync(configFolder, ["restore", "--api", "--force", "--no-cloud-sync", "--path", folder, source.ManifestName], ct);
        return LudusaviOutput.Processed(output, source.ManifestName);
    }

    /// <summary>The custom name recorded for a game, used when the player gave Selmenex's Console a save folder.</summary>
    private static string CustomName(Game game) => $"ZaldeTro {game.Id}";

    /// <summary>A folder in the temp directory for preview runs.</summary>
    private static string PreviewFolder() => Path.Combine(Path.GetTempPath(), "zaldetro-ludusavi-preview");

    /// <summary>
    /// Runs Ludusavi with the given config folder. A run that cannot start or exits with an error gives
    /// empty output.
    /// </summary>
    private async Task<string> RunAsync(string configFolder, IReadOnlyList<string> arguments, CancellationToken ct)
    {
        try
        {
            // The manifest is not updated online: the copy beside the config is used.
            CommandOutput result = await runner.CaptureAsync(
                location.Executable,
                new List<string> {
                    "--config", configFolder,
                    "--no-manifest-update",
                }.Concat(arguments).ToList(),
                ct);
            // A request that could not be read is an error, and parses to nothing just the same.
            return result.ExitCode == 0 ? result.Text : string.Empty;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or System.IO.IOException or InvalidOperationException)
        {
            return string.Empty;
        }
    }
}
