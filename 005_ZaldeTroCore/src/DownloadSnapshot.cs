namespace ZaldeTro.Core;

// How many of the saves still to fetch are done, for the window that gets them.
public record DownloadSnapshot(bool Running, int Total, int Done, int GamesKept, int Waiting)
{
    public static DownloadSnapshot Idle { get; } = new(false, 0, 0, 0, 0);
}
