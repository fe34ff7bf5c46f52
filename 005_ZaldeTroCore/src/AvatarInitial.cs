/*
 * Returns the upper-cased first character of the trimmed name, or "?" for null, empty or
 * whitespace.
 */
namespace ZaldeTro.Core;

public static class AvatarInitial
{
    public static string Of(string name) =>
        string.IsNullOrWhiteSpace(name) ? "?" : name.Trim()[..1].ToUpperInvariant();
}
