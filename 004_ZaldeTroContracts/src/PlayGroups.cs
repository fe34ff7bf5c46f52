namespace ZaldeTro.Contracts;

public static class PlayGroups
{
    public const int MinMembers = 2;
    public const int MaxMembers = 4;

    /// <summary>
    /// The stable identity of a group's shared save for a game — the sorted distinct
    /// member ids, dash-stripped and joined by '+'.
    /// </summary>
    public static string Key(IEnumerable<Guid> members) =>
        string.Join('+', members.Distinct().Order().Select(id => id.ToString("N")));

    /// <summary>
    /// Parses "guid,guid,..." into a validated member set; null when malformed,
    /// out of the 2-4 member size, or containing duplicates. Does not check that the
    /// members exist.
    /// </summary>
    public static IReadOnlyList<Guid>? Parse(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;

        var parts = value.Split(',', StringSplitOptions.TrimEntries);
        var ids = new List<Guid>();
        foreach (var part in parts)
        {
            if (!Guid.TryParse(part, out var id)) return null;
            ids.Add(id);
        }

        var distinct = ids.Distinct().Order().ToList();
        return distinct.Count == ids.Count && distinct.Count is >= MinMembers and <= MaxMembers
            ? distinct
            : null;
    }

    public static string QueryOf(IEnumerable<Guid> members) =>
        "group=" + string.Join(',', members.Distinct().Order().Select(id => id.ToString("D")));

    public static string Scope(string route, IEnumerable<Guid>? members)
    {
        if (members == null) return route;
        return route + (route.Contains('?') ? '&' : '?') + QueryOf(members);
    }
}
