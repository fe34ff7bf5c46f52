namespace ZaldeTro.Core;

using System.Text.RegularExpressions;

/// <summary>
/// Turns a release name into the name a shelf should show: minus the release group, the version and
/// the brackets that dumps append.
/// </summary>
public static partial class TitleCleaner
{
    public static string Clean(string folderName)
    {
        var name = folderName.Replace('_', ' ');

        name = BracketTag().Replace(name, string.Empty);
        name = VersionSuffix().Replace(name, string.Empty);

        // Release names that join their words with dots. A name that already has real
        // spaces is left alone, because a dot there may be part of the name.
        if (!name.Contains(' ', StringComparison.Ordinal))
        {
            name = name.Replace('.', ' ');
        }

        name = Spaces().Replace(name, " ").Trim().TrimEnd('-', '+').Trim();

        return name.Length == 0 ? folderName.Trim() : name;
    }

    /// <summary>[v1.2.3], (Repack), [Multi14]: a tag, not part of the name.</summary>
    [GeneratedRegex(@"[\[(][^\])]*\b(repack|multi\d*|v\d|build|dlcs?)\b[^\])]*[\])]", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex BracketTag();

    /// <summary>Everything from a version onwards: "- v1.0.2f (digital) (5711...)".</summary>
    [GeneratedRegex(@"\s*[-+]?\s*\b(?:v\d+(?:\.\d+)+\S*|build\s*\d+|multi\d+)\b.*$", RegexOptions.IgnoreCase, 1000)]
    private static partial Regex VersionSuffix();

    [GeneratedRegex(@"\s+", RegexOptions.None, 1000)]
    private static partial Regex Spaces();
}
