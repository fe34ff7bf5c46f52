/*
 * Validates lowercase ids and rejects any containing ".."; RequireProfile throws on invalid ones.
 */
using System.Text.RegularExpressions;

namespace ZaldeTro.Contracts;

public static partial class SafeId
{
    public static bool IsValid(string? id) =>
        id != null && Pattern().IsMatch(id) && !id.Contains("..", StringComparison.Ordinal);

    public static string RequireProfile(string? profileId) =>
        IsValid(profileId) ? profileId! : throw new ArgumentException("Invalid profile id.", nameof(profileId));

    /// <summary>
    /// A letter or digit comes first, then up to 99 more, so 1 to 100 characters.
    /// </summary>
    [GeneratedRegex(@"^[a-z0-9][a-z0-9._-]{0,99}$")]
    private static partial Regex Pattern();
}
