namespace ZaldeTro.Core;

/// <summary>Reading a game's program down to the path people see.</summary>
public static class GameProgram
{
    /// <summary>The program relative to the game's folder, as people see it.</summary>
    public static string Describe(Game game)
        => Path.GetRelativePath(game.Folder, game.Executable);

    /// <summary>Whether a path points at a program inside the game's folder.</summary>
    public static bool IsChoosable(Game game, string? path)
        => path is not null
            && path.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
            && AppFiles.IsFileInside(game.Folder, path);
}
