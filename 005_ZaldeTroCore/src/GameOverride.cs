/*
 * Holds a player's per-game changes and lays them over a scanned Game; the chosen program is kept
 * only when AppFiles.IsFileInside accepts it for the game's folder.
 */
namespace ZaldeTro.Core;

// Only the things the player fixed. Everything else stays automatic.
public record GameOverride(string? Executable = null, string LaunchOptions = "",
    string? SaveFolder = null)
{
    public bool IsEmpty => Executable is null && LaunchOptions.Length == 0 && SaveFolder is null;

    public Game ApplyTo(Game game)
    {
        var program = Executable is { } chosen && AppFiles.IsFileInside(game.Folder, chosen)
            ? chosen : game.AutomaticExecutable;
        return game with { Executable = program, LaunchOptions = LaunchOptions, SaveFolder = SaveFolder };
    }
}
