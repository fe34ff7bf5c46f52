using System.Globalization;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Says where a branch came from, in one line — a branch without its name is just a second copy.
/// </summary>
/// <remarks>
/// Pure: arguments in, string out, no I/O.
/// </remarks>
public static class BranchOrigin
{
    /// <summary>
    /// The words for a playthrough's origin — <c>null</c> for one made from nothing.
    ///
    /// When the source is still here the words carry its name; when it has been taken away,
    /// they say "another playthrough" instead. The date is the branch's own.
    /// </summary>
    public static string? Describe(PlaythroughInfo info, IEnumerable<PlaythroughInfo> all)
    {
        if (info.BranchedFromId is not { } from)
        {
            return null;
        }

        var source = all.FirstOrDefault(p => p.Id == from)?.Name ?? "another playthrough";
        return $"Branched from {source}, "
             + info.CreatedAt.ToLocalTime().ToString("d MMM", CultureInfo.InvariantCulture);
    }
}
