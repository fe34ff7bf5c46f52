using System.Globalization;
using System.Text.RegularExpressions;

namespace ZaldeTro.Contracts;

/// <summary>
/// Names a PC's variant of a playthrough: one playthrough, one variant per PC, named for where it came from.
/// The tag has the form <c> (device, d MMM HH:mm)</c>.
/// </summary>
public static partial class BranchNamer
{
    /// <summary>Keeps one long host name from shoving a playthrough's own name off the screen.</summary>
    const int MaxDeviceLength = 30;

    /// <summary>
    /// "Headline (PC-DEV, 5 Aug 14:30)". The date is written with the invariant culture so the tag reads the same
    /// on every PC.
    /// </summary>
    [GeneratedRegex(@"\s*(?<tag>\([^()]*, \d{1,2} [A-Za-z]{3} \d{2}:\d{2}\))(?: \d+)?\s*$", RegexOptions.CultureInvariant)]
    private static partial Regex BranchSuffix();

    /// <summary>
    /// Strips branch tags down to the name the variant was copied from. Applied repeatedly so a variant of a
    /// variant still loses every tag; a name that would become empty keeps its last tag.
    /// </summary>
    public static string Root(string name)
    {
        var current = name.Trim();
        for (var stripped = BranchSuffix().Replace(current, ""); stripped.Length > 0 && stripped != current;
            current = stripped, stripped = BranchSuffix().Replace(current, "")) { }
        return current;
    }

    public static string Build(string currentName, string device, DateTimeOffset at, IEnumerable<string> existing)
        => Next(Root(currentName), $" ({Device(device)}, {at.ToString("d MMM HH:mm", CultureInfo.InvariantCulture)})", existing);

    /// <summary>To carry a branch across devices: unique, but keeping the tag it already has.</summary>
    public static string Unique(string name, IEnumerable<string> existing)
    {
        var trimmed = name.Trim();
        var tag = BranchSuffix().Match(trimmed);
        return tag.Success && tag.Index > 0
            ? Next(trimmed[..tag.Index], " " + tag.Groups["tag"].Value, existing)
            : Next(trimmed, "", existing);
    }

    static string Next(string root, string tag, IEnumerable<string> existing) => NameUniquifier.Next(root, tag,
        existing.Select(name => name.Trim()), Format);

    /// <summary>A device name that cannot break the tag's brackets or its comma.</summary>
    static string Device(string device)
    {
        var cleaned = device.Replace('(', '[').Replace(')', ']').Replace(',', ' ').Trim();
        if (cleaned.Length == 0) return "PC";
        return cleaned.Length <= MaxDeviceLength ? cleaned : cleaned[..MaxDeviceLength];
    }

    static readonly NameFormat Format = new(number => $" {number}", PlaythroughNaming.MaxLength, true);
}
