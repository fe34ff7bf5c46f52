namespace ZaldeTro.Contracts;

public static class PlaythroughNaming
{
    public const int MaxLength = 100;

    /// <summary>Null when the name is acceptable, the message to show otherwise.</summary>
    public static string? Validate(string name) =>
        name.Length > MaxLength || name.Length == 0
            ? $"A name needs 1 to {MaxLength} characters."
            : null;

    /// <summary>" (copy)", then " (copy) 2" and so on.</summary>
    public static string OwnCopyName(string name, IEnumerable<string> taken)
        => NameUniquifier.Next(name.Trim(), " (copy)", taken.Select(n => n.Trim()), OwnCopyNumbers);

    /// <summary>
    /// " (from {ownerName})" keeps its ownership even at the 100-character limit:
    /// truncate the name first, never the suffix.
    /// </summary>
    public static string CopyName(string name, string ownerName)
    {
        var suffix = $" (from {ownerName})";
        return (name.Length + suffix.Length > MaxLength
            ? name[..Math.Max(1, MaxLength - suffix.Length)] : name) + suffix;
    }

    private static readonly NameFormat OwnCopyNumbers =
        new(number => $" {number}", MaxLength, true);
}
