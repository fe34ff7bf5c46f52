using System.Text.RegularExpressions;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Where a downloaded version gets kept. Each zone has its own so a version already on its way
/// up is not fetched again; reading looks in every zone, so what streaming wrote in
/// %ProgramData% still serves a revert made outside it.
/// </summary>
public sealed partial class VersionStore(DataLocation location, SaveWorkFolder work)
{
    public async Task<string?> FindAsync(VersionKey key, CancellationToken ct)
    {
        foreach (var layout in (await location.StateAsync(ct)).Readable)
        {
            var file = layout.VersionFile(key.PlaythroughId, key.Revision, key.Sha256);
            if (!File.Exists(file)) continue;
            if (await IsIntactAsync(file, key.Sha256, ct)) return file;
            SetAside(file);
        }
        return null;
    }

    public async Task<LocalVersion?> LatestAsync(Guid playthroughId, CancellationToken ct)
    {
        LocalVersion? best = null;
        foreach (var layout in (await location.StateAsync(ct)).Readable)
            foreach (var version in List(playthroughId, layout))
                if (best is null || version.Revision > best.Revision) best = version;
        return best;
    }

    /// <summary>Keeps a queued or downloaded zip under its version; null when it could not.</summary>
    public async Task<string?> StoreAsync(VersionKey key, string path, CancellationToken ct)
    {
        var target = (await location.ActiveAsync(ct)).VersionFile(key.PlaythroughId, key.Revision, key.Sha256);
        await WriteAsync(path, target, key.Sha256, ct);
        work.Remove(path);
        return File.Exists(target) ? target : null;
    }

    private async Task WriteAsync(string source, string target, string sha256, CancellationToken ct)
    {
        try
        {
            await AtomicFile.TryWriteAsync(target, async stream =>
            {
                await using var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read);
                var (actual, _) = await FileHash.CopyAsync(input, stream, ct);
                return FileHash.Same(actual, sha256);
            }, false, ct);
        }
        catch (IOException) when (File.Exists(target))
        {
            // A loser of the rename race is a winner: another process wrote the same content.
        }
    }

    private static async Task<bool> IsIntactAsync(string file, string sha256, CancellationToken ct)
        => FileHash.Same(await FileHash.OfFileAsync(file, ct), sha256);

    private static void SetAside(string file)
    {
        try { File.Move(file, $"{file}.damaged-{Guid.NewGuid():N}"); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }

    private static List<LocalVersion> List(Guid playthroughId, LocationLayout layout)
    {
        var result = new List<LocalVersion>();
        try
        {
            if (!Directory.Exists(layout.VersionsFolder(playthroughId))) return result;
            foreach (var path in Directory.EnumerateFiles(layout.VersionsFolder(playthroughId), "*.zip"))
            {
                var match = FileName().Match(Path.GetFileName(path));
                if (match is { Success: true })
                    result.Add(new LocalVersion(
                        playthroughId, int.Parse(match.Groups[1].Value), match.Groups[2].Value, path));
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return result;
    }

    [GeneratedRegex(@"^(\d{1,9})-([0-9a-f]{64})\.zip$")]
    private static partial Regex FileName();
}
