namespace ZaldeTro.Core;

using System.Threading;

/// <summary>What a download left on disk, and what it said the bytes hash to.</summary>
/// <remarks>
/// The path, not the bytes: a save can be large and lives in a file already, so there is nothing
/// to be gained reading it into memory.
/// </remarks>
public record DownloadedSave(string Path, string? Sha256);

/// <summary>
/// Downloads a playthrough's save zip to a file in our own work folder.
/// </summary>
/// <remarks>
/// One task here rather than one in each place that needs saves from the hub: each wants the same
/// "ask, take the file, throw it away on failure".
/// </remarks>
public sealed class HubSaveDownload(HubBinaryApi binary, SaveWorkFolder work)
{
    /// <summary>
    /// Downloads what <paramref name="route"/> names.
    /// </summary>
    public async Task<ApiResult<DownloadedSave>> RunAsync(Account account, string route, CancellationToken ct)
    {
        string path = work.NewFile(".zip");
        ApiResult<DownloadedSave> done = await binary.DownloadAsync(account, route, path, ct);
        if (!done.IsOk)
        {
            // A failed download leaves nothing worth keeping: remove the file.
            work.Remove(path);
        }

        return done;
    }
}
