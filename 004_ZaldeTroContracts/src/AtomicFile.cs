/*
 * Writes to a uniquely named temp file beside the target, forces it to disk, then moves it onto
 * the target, so an interrupted write never leaves a partial target.
 */
namespace ZaldeTro.Contracts;

public static class AtomicFile
{
    public static async Task<bool> TryWriteAsync(
        string target, Func<Stream, Task<bool>> write, bool overwrite, CancellationToken ct)
    {
        // A root path yields no directory name, so the current directory is used.
        Directory.CreateDirectory(Path.GetDirectoryName(target) ?? ".");

        var temp = $"{target}.{Guid.NewGuid():N}.tmp";
        try
        {
            // When the callback returns false, the target is left untouched.
            if (!await WriteNewAsync(temp, write, ct))
                return false;

            // With overwrite false, an existing target makes Move throw; finally still removes the
            // temp.
            File.Move(temp, target, overwrite);
            return true;
        }
        finally
        {
            // After a successful move the temp no longer exists, so this only cleans up failures.
            Discard(temp);
        }
    }

    public static Task WriteAsync(
        string target, Func<Stream, Task> write, bool overwrite, CancellationToken ct) =>
        TryWriteAsync(target, async stream => { await write(stream); return true; }, overwrite, ct);

    public static async Task<bool> WriteNewAsync(string path, Func<Stream, Task<bool>> write, CancellationToken ct)
    {
        await using var stream = new FileStream(
            path, FileMode.CreateNew, FileAccess.Write, FileShare.None, 81920, useAsync: true);
        if (!await write(stream))
            return false;

        await stream.FlushAsync(ct);
        // Durable to disk, not just the OS cache.
        stream.Flush(flushToDisk: true);
        return true;
    }

    public static void Discard(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }
}
