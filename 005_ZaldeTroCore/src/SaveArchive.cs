using System.IO.Compression;
using System.Security.Cryptography;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Packs save files into a deterministic zip, hashes the contents and unpacks them
/// back into a folder. Streams throughout; nothing is buffered whole.
/// </summary>
public sealed class SaveArchive
{
    private static readonly DateTimeOffset Stamp = new(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

    public async Task<string> ZipAsync(string folder, string zipPath, CancellationToken ct)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(zipPath) ?? ".");
        await using (var stream = new FileStream(zipPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
        {
            using var zip = new ZipArchive(stream, ZipArchiveMode.Create);
            foreach (var file in Files(folder))
            {
                var entry = zip.CreateEntry(Relative(folder, file), CompressionLevel.Optimal);
                entry.LastWriteTime = Stamp; // equal inputs produce equal bytes
                await using var target = entry.Open();
                await using var source = new FileStream(file, FileMode.Open, FileAccess.Read,
                    FileShare.Read);
                await source.CopyToAsync(target, ct);
            }
        }

        return await FileHash.OfFileAsync(zipPath, ct);
    }

    public async Task ExtractAsync(string zipPath, string folder, CancellationToken ct)
    {
        // Entries that would land outside the folder are refused.
        var root = Path.GetFullPath(folder);
        using var zip = ZipFile.OpenRead(zipPath);
        foreach (var entry in zip.Entries.Where(e => e.Name.Length > 0)) // skip directory entries
        {
            var target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
            if (!AppFiles.IsBelow(root, target))
            {
                throw new InvalidDataException("The save file is not valid.");
            }

            Directory.CreateDirectory(Path.GetDirectoryName(target) ?? folder);
            await using var source = entry.Open();
            await using var destination = new FileStream(target, FileMode.CreateNew, FileAccess.Write, FileShare.None);
            await source.CopyToAsync(destination, ct);
        }
    }

    public async Task<string> ContentHashAsync(string folder, CancellationToken ct)
    {
        // One hash over every file: path and contents, in a stable order.
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        foreach (var file in Files(folder).Where(f => !IsMapping(folder, f)))
        {
            hash.AppendData(System.Text.Encoding.UTF8.GetBytes(Relative(folder, file) + "\0"));
            await using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
            var buffer = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(buffer, ct)) > 0)
            {
                hash.AppendData(buffer.AsSpan(0, read));
            }

            hash.AppendData([0]);
        }

        return Convert.ToHexStringLower(hash.GetHashAndReset());
    }

    private static IEnumerable<string> Files(string folder) =>
        Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
            .OrderBy(f => Relative(folder, f), StringComparer.Ordinal);

    private static string Relative(string folder, string file) =>
        Path.GetRelativePath(folder, file).Replace('\\', '/');

    /// <summary>
    /// The toolbox's own record of what a backup maps, left out of the content hash.
    /// </summary>
    private static bool IsMapping(string folder, string file) =>
        Path.GetFileName(file) == "mapping.yaml"
        && Relative(folder, file).Count(c => c == '/') == 1; // the folder's own, not a save's
}
