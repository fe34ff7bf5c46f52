namespace ZaldeTro.Core;

public static class GameListText
{
    /// <summary>Whether a game's title contains what to search with.</summary>
    public static bool Matches(string title, string search)
        => title.Contains(search.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>A number of games with the right word beside it.</summary>
    public static string Count(int games) => Plural.Of(games, "game");

    /// <summary>
    /// Refills <paramref name="shown"/> with the games whose title matches the search,
    /// and returns the heading and words for an empty list together with the count
    /// of the games shown.
    /// </summary>
    public static (string Heading, string Words, string Count) Filter<T>(
        IReadOnlyList<T> all, Func<T, string> title, string search, ICollection<T> shown)
    {
        shown.Clear();
        foreach (var game in all.Where(game => Matches(title(game), search)))
        {
            shown.Add(game);
        }

        var (heading, words) = Empty(all.Count > 0);
        return (heading, words, Count(shown.Count));
    }

    /// <summary>
    /// The title and words for an empty game list: one line to put a game in and one
    /// to loosen a search that matches nothing.
    /// </summary>
    public static (string Heading, string Words) Empty(bool anyGames)
        => anyGames
            ? ("No games found", "Try a different search.")
            : ("No games yet", "Add a game folder in Settings, with one folder per game inside it.");
}
