namespace ZaldeTro.Core;

/// <summary>
/// The one place archives and extracted saves are built and thrown away, under a known root.
/// </summary>
/// <remarks>
/// One place owns this on purpose: uploading and restoring only ever delete what this handed
/// out, never a path that arrived from outside.
/// </remarks>
public sealed class SaveWorkFolder
{
    private readonly AppDataPaths _paths;

    public SaveWorkFolder(AppDataPaths paths)
    {
        _paths = paths;
    }

    /// <summary>A fresh empty folder. The caller removes it when done.</summary>
    public string NewFolder()
    {
        var path = Path.Combine(_paths.SaveWorkRoot, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>A fresh empty file name for this app's work, with the given extension.</summary>
    public string NewFile(string extension)
    {
        Directory.CreateDirectory(_paths.SaveWorkRoot);
        return Path.Combine(_paths.SaveWorkRoot, Guid.NewGuid().ToString("N") + extension);
    }

    /// <summary>
    /// Removes a file or folder, but only if it really lives under this app's work root.
    /// </summary>
    /// <remarks>
    /// The containment check is the whole point: restore and upload paths can arrive from the
    /// queue or a caller, and deleting anywhere else is not an option.
    /// </remarks>
    public void Remove(string path)
    {
        var full = Path.GetFullPath(path);
        if (!AppFiles.IsBelow(Path.GetFullPath(_paths.SaveWorkRoot), full)) return;

        try
        {
            if (Directory.Exists(full)) Directory.Delete(full, recursive: true);
            else File.Delete(full);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Work folders are disposable.
        }
    }
}
