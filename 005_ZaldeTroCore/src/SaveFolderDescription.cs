namespace ZaldeTro.Core;

/// <summary>What the library shows about a game's save folder, in one line.</summary>
public static class SaveFolderDescription
{
    /// <summary>
    /// When Ludusavi is not with the app there is nothing to look under — this says so
    /// instead of pretending it will find one later.
    /// </summary>
    public const string NotInstalled =
        "Ludusavi is not installed with the app, so saves cannot be found.";

    public static string Of(Game game, SaveSource? source) => source switch
    {
        null => "No saves found automatically. Choose the folder where the game keeps its saves.",
        { IsCustom: true } => "Folder chosen by you: " + game.SaveFolder,
        _ => $"Found automatically as \"{source.ManifestName}\"" +
             (source.Paths.Count > 0 ? ": " + Path.GetDirectoryName(source.Paths[0]) : "."),
    };
}
