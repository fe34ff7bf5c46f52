/*
 * Scans a folder of made-up game folders and checks the titles, ids, order and chosen program the
 * library derives from folder and file names.
 */
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.Core;

public class GameLibraryTests
{
    [Fact]
    public async Task A_folder_of_game_folders_gives_clean_titles_unique_ids_and_the_game_s_own_program()
    {
        using var host = new AppHost();
        var library = Path.Combine(host.Root, "games");
        var quest = Steps.MakeGame(library, "Star_Quest [v1.2] (Repack)", "StarQuest.exe");
        File.WriteAllText(Path.Combine(quest, "unins000.exe"), "helper, much larger than the game itself");
        File.WriteAllText(Path.Combine(quest, "Tool.exe"), "a larger program that is not the game");
        Steps.MakeGame(library, "Alpha.Racer", "Launcher.exe");
        Steps.MakeGame(library, "Moon.Base.[Repack]", "MoonBase.exe");
        // A folder with no program in it is not a game, so three games come back, sorted by title.
        Directory.CreateDirectory(Path.Combine(library, "Not a game"));

        var games = await host.Get<GameLibrary>().ScanAsync([library], CancellationToken.None);

        Assert.Equal(["Alpha Racer", "Moon Base", "Star Quest"], games.Select(g => g.Title));
        // The expected ids keep the lowercased folder name, turning each run of characters other
        // than letters, digits and dots into one hyphen, with none at the end.
        Assert.Equal(["alpha.racer", "moon.base.-repack", "star-quest-v1.2-repack"], games.Select(g => g.Id));
        Assert.Equal("StarQuest.exe", Path.GetFileName(games[2].Executable));
        Assert.Equal("Launcher.exe", Path.GetFileName(games[0].Executable));
    }
}
