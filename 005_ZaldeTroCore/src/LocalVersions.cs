using System.IO.Compression;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>What identifies one saved version on this device: its playthrough, revision, and content hash.</summary>
public record VersionKey(Guid PlaythroughId, int Revision, string Sha256);

/// <summary>A version saved to this device, with where it lives.</summary>
public record LocalVersion(Guid PlaythroughId, int Revision, string Sha256, string Path)
{
    /// <summary>This device's copy as the Hub sees a version - with its size, the part this device knows.</summary>
    public PlaythroughVersion AsHubVersion() => new(Revision, new FileInfo(Path).Length, string.Empty, DateTimeOffset.MinValue, Sha256);
}

/// <summary>
/// What one folder's contents come to when copied elsewhere: how many files moved, and the problem when
/// the copy fell over partway.
/// </summary>
public record CopyOutcome(int Files, string? Error);

/// <summary>Where a change of save location is - its success, what it cost to get there, and the old folders left standing.</summary>
public record LocationChange(string? Error, int FilesCopied, IReadOnlyList<string> OldFolders)
{
    /// <summary>True when the change worked.</summary>
    public bool IsOk => Error is null;
    public static LocationChange Fail(string error) => new(error, 0, []);
}

/// <summary>
/// Where one device keeps its saves: its own device folder at the chosen root, plus that root's shared
/// version store and the per-device backups the root already holds. Every path the device works with is
/// derived here, so the folder lives in exactly one place.
/// </summary>
public sealed record LocationLayout(string Root, string DeviceId)
{
    /// <summary>The folder holding one playthrough's versions (any device's).</summary>
    public string VersionsFolder(Guid playthroughId) => Path.Combine(VersionsRoot, playthroughId.ToString("D"));

    /// <summary>The shared version store's root - one folder per playthrough.</summary>
    public string VersionsRoot => Path.Combine(Root, "versions");

    /// <summary>One version's zip file.</summary>
    public string VersionFile(Guid playthroughId, int revision, string sha256) => Path.Combine(VersionsFolder(playthroughId), $"{revision}-{sha256}.zip");

    /// <summary>The folder holding one game's pre-restore backups (any device's).</summary>
    public string BackupsFolder(string profileId, string gameId) => Path.Combine(BackupsRoot, profileId, gameId);

    /// <summary>The folder the pre-restore backups live under, per device.</summary>
    public string BackupsRoot => Path.Combine(Root, "backups");

    /// <summary>This device's own folder - its identity, its queue, its cache.</summary>
    public string DeviceFolder => Path.Combine(Root, "devices", DeviceId);

    /// <summary>One profile's queue, on this device.</summary>
    public string QueueFolder(string profileId) => Path.Combine(QueueRoot, profileId);
    public string QueueRoot => Path.Combine(DeviceFolder, "save-queue");
}

/// <summary>
/// Moves a device's folder from one location to another: the spine (its device folder, version cache, and
/// queue), the version store, and the per-device backups, each as its own folder so the two halves differ
/// only in the root. Files already present at the destination are left as they are - always the same
/// content, because a version file is named for its hash - so a half moved in an earlier run is finished,
/// not copied twice.
/// </summary>
public sealed class LocationCopier
{
    /// <summary>The message for a copy that fell over partway - the location is unchanged.</summary>
    public const string CopyFailed = "The saves could not be copied to that folder. Nothing was changed.";

    public async Task<CopyOutcome> CopyAsync(LocationLayout from, LocationLayout to, CancellationToken ct)
    {
        int files = 0;
        try
        {
            foreach ((string source, string target) in Folders(from).Zip(Folders(to)))
                files += await CopyFolderAsync(source, target, ct);
            return new CopyOutcome(files, null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Partway is fine: a re-copy picks the files back up, and the location is changed only once
            // every file is in its new place - nothing else overwrites a save in the meantime.
            return new CopyOutcome(files, CopyFailed);
        }
    }

    private static string[] Folders(LocationLayout layout) => [layout.VersionsRoot, layout.BackupsRoot, layout.DeviceFolder];

    private static async Task<int> CopyFolderAsync(string from, string to, CancellationToken ct)
    {
        if (!Directory.Exists(from)) return 0;               // nothing here yet
        int copied = 0;
        foreach (string file in Directory.EnumerateFiles(from, "*", SearchOption.AllDirectories)
            .Where(f => !f.EndsWith(".tmp", StringComparison.Ordinal)))
        {
            string target = Path.Combine(to, Path.GetRelativePath(from, file));
            if (File.Exists(target)) continue;               // a version is named for its hash - already copied, already the same
            await CopyFileAsync(file, target, ct);
            copied++;
        }
        return copied;
    }

    // Atomically, as a save zip is written everywhere else - a save is never half there.
    private static Task CopyFileAsync(string from, string target, CancellationToken ct) =>
        AtomicFile.WriteAsync(target, async destination =>
        {
            await using FileStream source = new(from, FileMode.Open, FileAccess.Read, FileShare.Read);
            await source.CopyToAsync(destination, ct);
        }, false, ct);
}
