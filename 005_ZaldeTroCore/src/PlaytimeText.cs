using System.Globalization;

namespace ZaldeTro.Core;

/// <summary>
/// How playtime reads to the people using the app. It also covers the honest ways of saying nothing: nobody has
/// played, or not yet for the minute a game must reach before its time counts. It only words a record; it decides
/// nothing, so every place that shows playtime words it the same way.
/// </summary>
public static class PlaytimeText
{
    /// <summary>For a game nobody has played, so there is nothing to date.</summary>
    public const string NotPlayed = "Not played yet";

    /// <summary>The date only, for where an exact time is more than the room can give up.</summary>
    public static string LastPlayed(GamePlay play) =>
        play is null ? NotPlayed : "Last played: " + play.LastPlayed.ToLocalTime().ToString("d MMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>The page, where saying "none" for a game nobody has opened is the point.</summary>
    public static string Total(GamePlay play) => "Total playtime: " + (Measured(play) ?? "none yet");

    /// <summary>The played total alone, or <c>NotPlayed</c> where nothing has been tallied yet.</summary>
    public static string Status(GamePlay play) => Measured(play) ?? NotPlayed;

    /// <summary>
    /// How far a playthrough has got: <c>NotPlayed</c> without a last-played date, otherwise the total and the date.
    /// It can be called before the record exists, from the same two numbers the record will carry.
    /// </summary>
    public static string Playthrough(DateTimeOffset? lastPlayed, long playedSeconds)
    {
        if (lastPlayed is not { } last)
        {
            return NotPlayed;
        }
        var play = new GamePlay(last, TimeSpan.FromSeconds(playedSeconds));

        // Less than the shortest counted time still shows as played, rather than being swallowed into "none yet".
        return (Measured(play) ?? "Under 1 min") + " · " + LastPlayed(play);
    }

    /// <summary>The played total, or none where it is shorter than the shortest counted time.</summary>
    static string? Measured(GamePlay? play)
    {
        if (play is not { } record || record.TotalPlaytime < Shortest)
        {
            return null;
        }
        return Duration(record.TotalPlaytime);
    }

    static string Duration(TimeSpan time)
    {
        var hours = (int)time.TotalHours;
        return hours == 0 ? $"{time.Minutes} min" : $"{hours} h {time.Minutes} min";
    }

    // The shortest total that is worded as time played.
    static readonly TimeSpan Shortest = TimeSpan.FromMinutes(1);
}
