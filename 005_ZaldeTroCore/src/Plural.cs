namespace ZaldeTro.Core;

/// <summary>
/// Tells which word a number earns: "1 drive", "5 drives", "1 eject", "4 ejects". Every count but one takes the
/// plural, zero included.
/// </summary>
public static class Plural
{
    public static string Of(int count, string noun) => $"{count} {noun}{(count == 1 ? string.Empty : "s")}";
}
