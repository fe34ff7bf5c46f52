namespace ZaldeTro.Core;

/// <summary>Paths in the handful of comparison and containment forms <see cref="LocalAppScanner"/> and <see cref="LocalAppLauncher"/> need.</summary>
public static class AppFiles
{
    public static string Normalize(string path) => Path.GetFullPath(path.Trim().Trim('"')).TrimEnd('\\', '/');

    public static bool Same(string a, string b) => string.Equals(Normalize(a), Normalize(b), StringComparison.OrdinalIgnoreCase);

    public static bool IsProgram(string path) => Path.GetExtension(path).Equals(".exe", StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether <paramref name="path"/> is the <paramref name="folder"/> itself or anywhere below it.</summary>
    public static bool IsInside(string folder, string path)
    {
        var relative = Path.GetRelativePath(folder, path);
        return !Path.IsPathRooted(relative)
               && relative is not ".."
               && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
               && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
    }

    public static bool IsFileInside(string folder, string path) => IsInside(folder, path) && File.Exists(path);

    /// <summary>True when <paramref name="path"/> is strictly beneath <paramref name="folder"/>, a distinction a shortcut cannot otherwise make from its working directory alone.</summary>
    public static bool IsBelow(string folder, string path) =>
        path.StartsWith(Path.TrimEndingDirectorySeparator(folder) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);

    public static string NameOf(string path) => Path.GetFileNameWithoutExtension(path);
}
