/*
 * Classifies file names by matching the trimmed name against anchored regexes: one recognises a
 * numeric-prefixed, 64-hex-digit zip name, the other a fixed list of installer, redistributable,
 * crash-reporter and helper names.
 */
using System.Text.RegularExpressions;

namespace ZaldeTro;

public static partial class CrashSidecarClassifier
{
    /// <summary>
    /// Hex must be lowercase because IgnoreCase is absent.
    /// </summary>
    [GeneratedRegex(@"^(\d{1,9})-([0-9a-f]{64})\.zip$")]
    private static partial Regex VersionFilePattern { get; }

    /// <summary>
    /// The whole name must match, so a name with an extension such as "setup.exe" fails; slow input
    /// throws after 1000 ms.
    /// </summary>
    [GeneratedRegex(@"^(unins\d*|setup|language[_-]setup|install|uninstall|dxwebsetup|dxsetup|quicksfv|vc[_-]?redist.*|crs[-_].*|crashreport.*|crashhandler.*|crashpad[_-]handler|unitycrash.*|ue.*crash.*|bugreport.*|cefsubprocess.*|.*[.]browsersubprocess|createdump|dotnet)$",
        RegexOptions.IgnoreCase, 1000)]
    private static partial Regex KnownSidecarPattern { get; }

    [GeneratedRegex(@"[^\p{L}\p{N}]", RegexOptions.None, 1000)]
    private static partial Regex NonLetterOrDigitPattern { get; }

    public static bool IsVersionFile(string? fileName)
        => fileName != null && VersionFilePattern.IsMatch(fileName.Trim());

    public static bool IsKnownSidecar(string? fileName)
    {
        // Null, empty or blank names return false rather than reaching the regex.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return false;
        }

        return KnownSidecarPattern.IsMatch(fileName.Trim());
    }
}
