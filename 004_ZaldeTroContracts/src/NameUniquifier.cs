using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldeTro.Contracts;

/// <summary>
/// How to name one of a run of copies: how the copy number is written, how long a name may be, and whether
/// names differing only in case count as the same.
/// </summary>
public sealed record NameFormat(Func<int, string> Number, int MaxLength, bool IgnoreCase);

/// <summary>
/// The first name in a run of copies of one title that is not taken: the title with no copy number, then the title with
/// "2", then "3". A tag keeps a copy named the same as the original out of the original's.
/// </summary>
public static class NameUniquifier
{
    public static string Next(string root, string tag, IEnumerable<string> taken, NameFormat format)
    {
        var names = taken.ToHashSet(format.IgnoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        for (var copy = 1; ; copy++)
        {
            var number = copy == 1 ? "" : format.Number(copy);
            var budget = format.MaxLength - tag.Length - number.Length;
            var name = (root.Length > budget ? root[..Math.Max(budget, 1)].TrimEnd() : root) + tag + number;
            if (!names.Contains(name)) return name;
        }
    }
}
