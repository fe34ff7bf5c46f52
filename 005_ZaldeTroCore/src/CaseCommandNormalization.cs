/*
 * Supplies two source-generated regexes that find separator runs and repeated dots.
 */
using System.Text.RegularExpressions;

namespace ZaldeTro;

public static partial class CaseCommandNormalization
{
    /// <summary>
    /// Uppercase letters fall outside the class, so they count as separators.
    /// </summary>
    [GeneratedRegex(@"[^a-z0-9._]+|_+")]
    private static partial Regex SeparatorsPattern { get; }

    [GeneratedRegex(@"\.{2,}")]
    private static partial Regex DoubleDotsPattern { get; }
}
