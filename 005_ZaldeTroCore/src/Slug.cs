using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Folder names for library entities.
/// </summary>
public static partial class Slug
{
    public const int MaxLength = 100;

    /// <summary>Empty when nothing survives, which callers treat as a name that cannot be used.</summary>
    public static string From(string text, int maxLength = MaxLength)
    {
        var slug = Separators().Replace(Plain(text), "-").Trim('-', '.', '_');
        slug = DoubleDots().Replace(slug, ".");
        slug = slug.Length > maxLength ? slug[..maxLength].TrimEnd('-', '.', '_') : slug;
        return SafeId.IsValid(slug) ? slug : string.Empty;
    }

    public static string Unique(string slug, IReadOnlySet<string> taken) => NameUniquifier.Next(slug, String.Empty, taken, Numbers);

    /// <summary>ASCII-lowercased name.</summary>
    public static string Plain(string text) => StripAccents(Transliterate(text.ToLowerInvariant()));

    /// <summary>These do not decompose under NFD, so an undecomposable "æ" would otherwise come out as nothing.</summary>
    private static string Transliterate(string text) => text
        .Replace("æ", "ae", StringComparison.Ordinal)
        .Replace("ø", "o", StringComparison.Ordinal)
        .Replace("å", "a", StringComparison.Ordinal)
        .Replace("ß", "ss", StringComparison.Ordinal);

    private static string StripAccents(string text)
    {
        var result = new StringBuilder(text.Length);
        var decomposed = text.Normalize(NormalizationForm.FormD);
        for (var i = 0; i < decomposed.Length; i++)
        {
            var c = decomposed[i];
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) result.Append(c);
        }
        return result.ToString();
    }

    [GeneratedRegex(@"[^a-z0-9._]+|_+")]
    private static partial Regex Separators();

    [GeneratedRegex(@"\.{2,}")]
    private static partial Regex DoubleDots();

    private static readonly NameFormat Numbers = new(number => $"-{number}", MaxLength, false);
}
