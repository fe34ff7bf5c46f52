using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.Kit;

public class GamesPageTests
{
    [AvaloniaFact]
    public async Task A_folder_added_shows_its_games_once()
    {
        using var pc = new GamesPc();
        await pc.Page.ActivateAsync();

        // The same folder is added twice on purpose. The page must keep a single entry, and its
        // games must not be listed twice.
        await pc.Page.AddGameFolderAsync(pc.Library);
        await pc.Page.AddGameFolderAsync(pc.Library);

        Assert.Equal([pc.Library], pc.Page.GameFolders);
        var row = Assert.Single(pc.Page.Games);
        // The folder holds two executables, and the row is expected to pick Quest.exe as the
        // program to run.
        Assert.Equal(("Quest", "Quest.exe"), (row.Game.Title, row.Program));
        // The folder must also be written to the settings store, not only held by the page.
        Assert.Equal([pc.Library], (await pc.Host.Get<SettingsStore>().LoadAsync(default)).GameFolders);
    }

    [AvaloniaFact]
    public async Task A_chosen_program_and_launch_options_are_what_the_next_launch_uses_until_set_back()
    {
        using var pc = new GamesPc();
        await pc.OpenQuestAsync();
        // Order() keeps the check independent of the order in which the folder listing returns the
        // programs.
        Assert.Equal(["Editor.exe", "Quest.exe"], pc.Page.Detail!.Programs.Order());

        pc.Page.Detail.Program = "Editor.exe";
        // The script logs its name followed by $*, which joins its arguments with single spaces.
        // So the quotes and the outer spaces do not appear in launches.txt, and "big map" shows as
        // plain words.
        pc.Page.Detail.LaunchOptions = " --windowed \"big map\" ";
        // The choice only takes effect once saved, because PlayAsync reads the game fresh from the
        // library rather than from the page.
        await pc.Page.SaveProgramCommand.ExecuteAsync(null);
        await pc.PlayAsync();
        // This goes back to the automatic program. The expected log shows that the launch options
        // are kept across that switch.
        await pc.Page.AutomaticProgramCommand.ExecuteAsync(null);
        await pc.PlayAsync();

        Assert.Null(pc.Page.Error);
        // There is one log line per play, in order: the first run used the chosen Editor.exe and
        // the second used the automatic Quest.exe. Both carry the same options.
        Assert.Equal(["Editor.exe --windowed big map", "Quest.exe --windowed big map"],
            File.ReadAllLines(Path.Combine(pc.Folder, "launches.txt")));
        // The list row shows the automatic program again once the choice is cleared.
        Assert.Equal("Quest.exe", pc.Page.Games.Single().Program);
    }

    [AvaloniaFact]
    public async Task A_playthrough_is_renamed_and_on_a_second_press_hidden_on_the_hub()
    {
        using var hub = new HubStandIn();
        using var pc = new GamesPc();
        var account = await pc.SignInAsync(hub.Url);
        await pc.OpenQuestAsync();
        // The script writes saves/slot.txt, so pointing the save folder here is what gives a play
        // a save to upload.
        await pc.Page.SetSaveFolderAsync(pc.Saves);
        await pc.PlayAsync();
        // Activating again reloads the detail, so it includes the playthrough that the play just
        // created.
        await pc.Page.ActivateAsync();

        var row = Assert.Single(pc.Page.Detail!.Playthroughs);
        // The padded name is expected on the hub as "Castle", with its spaces trimmed.
        row.Name = " Castle ";
        await pc.Page.RenameCommand.ExecuteAsync(row);
        Assert.Equal("Castle", Assert.Single(await pc.ListOnHubAsync(account)).Name);

        // The row is read again from the detail after the rename, and Hide is given that row.
        row = pc.Page.Detail.Playthroughs.Single();
        await pc.Page.HideCommand.ExecuteAsync(row);
        // The first Hide press only arms it, so the playthrough is still listed on the hub.
        Assert.Single(await pc.ListOnHubAsync(account));
        await pc.Page.HideCommand.ExecuteAsync(row);

        Assert.Null(pc.Page.Error);
        Assert.Empty(await pc.ListOnHubAsync(account));
        Assert.Empty(pc.Page.Detail.Playthroughs);
    }

    [AvaloniaFact]
    public async Task An_older_version_restored_becomes_the_save_on_disk()
    {
        using var hub = new HubStandIn();
        using var pc = new GamesPc();
        await pc.SignInAsync(hub.Url);
        await pc.OpenQuestAsync();
        await pc.Page.SetSaveFolderAsync(pc.Saves);
        // The script adds one to the counter on each run. After two plays slot.txt reads "2", and
        // revisions 1 and 2 are stored.
        await pc.PlayAsync();
        await pc.PlayAsync();
        await pc.Page.ActivateAsync();
        Assert.Equal("2", pc.Save);

        // This selects the stored version made by the first play, whose save held "1".
        var first = pc.Page.Detail!.Playthroughs.Single().Versions.Single(v => v.Version.Revision == 1);
        await pc.Page.RestoreCommand.ExecuteAsync(first);

        Assert.Null(pc.Page.Error);
        // Restoring writes revision 1 back over the save on disk, so the counter reads "1" again.
        Assert.Equal("1", pc.Save);
        Assert.Equal("Synced", pc.Page.Detail!.SyncText);
    }

    [AvaloniaFact]
    public async Task The_saves_folder_moved_keeps_the_stored_versions_and_a_folder_inside_it_is_refused()
    {
        using var hub = new HubStandIn();
        using var pc = new GamesPc();
        var account = await pc.SignInAsync(hub.Url);
        await pc.OpenQuestAsync();
        await pc.Page.SetSaveFolderAsync(pc.Saves);
        await pc.PlayAsync();
        // The playthrough's id is taken from the hub so that its latest stored version can be
        // looked up locally after the move.
        var playthrough = (await pc.ListOnHubAsync(account)).Single().Id;
        var moved = Path.Combine(pc.Host.Root, "moved");

        // A target inside the current default saves root is refused, and the page reports
        // DataLocationChanger.Nested.
        await pc.Page.MoveSavesAsync(Path.Combine(pc.Host.Paths.DefaultSavesRoot, "inside"));
        Assert.Equal(DataLocationChanger.Nested, pc.Page.Error);
        var location = pc.Host.Get<DataLocation>();   // a probe given up on is not a folder found missing
        // With a token that is already cancelled, the probe must throw OperationCanceledException
        // rather than report the folder as unreachable.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => location.ReachableAsync(moved, new CancellationToken(true)));
        // "moved" sits directly under the host root, outside the saves root, so this move is
        // accepted.
        await pc.Page.MoveSavesAsync(moved);

        Assert.Null(pc.Page.Error);
        Assert.StartsWith("Copied ", pc.Page.Status);
        Assert.Equal((moved, "The folder you chose."), (pc.Page.SavesFolder, pc.Page.SavesNote));
        var kept = await pc.Host.Get<VersionStore>().LatestAsync(playthrough, default);
        // The stored version's path now starts with the new folder, so the versions were moved
        // along with the folder.
        Assert.StartsWith(moved, kept?.Path);
    }
}

/// <summary>
/// The app as it builds itself, over a game folder made here: "games/Quest" holds Quest.exe and Editor.exe, shell
/// scripts that log their name and arguments to launches.txt and count their runs in saves/slot.txt.
/// </summary>
internal sealed class GamesPc : IDisposable
{
    /// <summary>
    /// The script logs its own name and arguments to launches.txt, reads saves/slot.txt (0 when
    /// that file is missing) and writes back the count plus one. Both paths are relative, so the
    /// tests' reads under Folder assume the program runs with its game folder as the working
    /// directory.
    /// </summary>
    private const string Script = "#!/bin/sh\necho \"$(basename \"$0\") $*\" >> launches.txt\n"
        + "runs=$(cat saves/slot.txt 2>/dev/null || echo 0)\necho $((runs + 1)) > saves/slot.txt\n";

    public GamesPc()
    {
        // CreateDirectory also makes the games and Quest folders above it. The script's redirect
        // into saves/slot.txt needs the saves folder to exist already.
        Directory.CreateDirectory(Saves);
        foreach (var exe in new[] { "Quest.exe", "Editor.exe" })
        {
            var path = Path.Combine(Folder, exe);
            File.WriteAllText(path, Script);
            // This mode gives the owner read, write and execute and gives everyone else read and
            // execute, so the scripts can be run.
            File.SetUnixFileMode(path, (UnixFileMode)0b111_101_101);
        }
        // The page is taken from every registered KitPage, so the tests exercise the same instance
        // the app shows.
        Page = Host.Services.GetServices<KitPage>().OfType<GamesViewModel>().Single();
    }

    /// <summary>
    /// Property initializers run before the constructor body, so Host.Root is ready when the
    /// constructor builds the folder paths from it.
    /// </summary>
    public AppHost Host { get; } = new();
    public GamesViewModel Page { get; }
    public string Library => Path.Combine(Host.Root, "games");
    public string Folder => Path.Combine(Library, "Quest");
    public string Saves => Path.Combine(Folder, "saves");
    public string Save => File.ReadAllText(Path.Combine(Saves, "slot.txt")).Trim();
    /// <summary>
    /// This stays "nobody" until SignInAsync stores the signed-in account's profile id. PlayAsync
    /// passes this id.
    /// </summary>
    private string ProfileId { get; set; } = "nobody";

    /// <summary>Makes the hub's administrator and signs this PC in as them.</summary>
    public async Task<Account> SignInAsync(string hubUrl)
    {
        var account = await Host.SignInAdminAsync(hubUrl, "ann@example.test", "Ann", "Quest-Pass-1234");
        await Host.Get<ProfileSelection>().SelectAsync(account, default);
        ProfileId = account.ProfileId;
        return account;
    }

    /// <summary>Adds the game folder on the page and opens Quest.</summary>
    public async Task OpenQuestAsync()
    {
        await Page.ActivateAsync();
        await Page.AddGameFolderAsync(Library);
        await Page.OpenCommand.ExecuteAsync(Page.Games.Single());
    }

    /// <summary>Plays Quest as the Cartridge does: the game as the library lists it now.</summary>
    public async Task PlayAsync()
    {
        // The game is listed fresh on every play, so a program or launch options saved on the page
        // apply. Single requires that exactly one game is installed.
        var game = (await Host.Get<InstalledGames>().ListAsync(default)).Single();
        Assert.Null((await Host.Get<GamePlayer>().PlayAsync(game, ProfileId, default)).Error);
    }

    /// <summary>
    /// The Value! access assumes that the hub call succeeded.
    /// </summary>
    public async Task<IReadOnlyList<PlaythroughInfo>> ListOnHubAsync(Account account) =>
        (await Host.Get<IPlaythroughClient>().ListAsync(account, "quest", default)).Value!.Playthroughs;

    public void Dispose() => Host.Dispose();
}
