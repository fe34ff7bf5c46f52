/*
 * Drives each Cartridge screen through a CartridgeHost the way the pad does. Each test seeds the
 * app's stores and clients directly with games, sign-ins, play history, playthroughs or household
 * PINs, then opens the Cartridge and presses pad actions through the input router. It asserts on
 * view models, focus keys and visible texts. Screens load and move focus on the UI dispatcher
 * after a press, so every check that depends on them first waits with UntilAsync. RecordPlayAsync
 * and Digits are the shared helpers.
 */
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using ZaldeTro.Cartridge.Input;
using ZaldeTro.Cartridge.Menu;
using ZaldeTro.Cartridge.Screens;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;
using ZaldeTro.WindowsStandIns;
using ZaldeTro.Ui;

namespace ZaldeTro.Tests.Cartridge;

/// <summary>Each Cartridge screen doing its job, driven the way the pad drives it.</summary>
public class CartridgeScreenTests
{
    /// <summary>
    /// Shortens CancellationToken.None for the many store and client calls below.
    /// </summary>
    private static readonly CancellationToken None = CancellationToken.None;

    /// <summary>
    /// Records one finished session that ends at end and lasts played, so it starts at end minus
    /// played; for example, 90 minutes ending at 20:00 starts at 18:30.
    /// </summary>
    private static Task RecordPlayAsync(CartridgeHost host, Account player, string gameId, TimeSpan played, DateTimeOffset end) =>
        host.Get<PlayHistoryStore>().RecordAsync(player.ProfileId, new GameSession(gameId, end - played, end, played), None);

    [AvaloniaFact]
    public async Task A_profile_picked_on_Profiles_reaches_Home()
    {
        using var host = new CartridgeHost();
        var ann = await host.SignInAsync();
        // Bob joins Ann's household as a member, so Profiles lists both by name; Bob, signed in
        // last, is the profile expected to take focus.
        var bob = await host.App.SignInMemberAsync(ann, "bob@example.test", "Bob", "Bob-Pass-1234");

        await host.OpenAsync();
        var profiles = Assert.IsType<ProfilesViewModel>(host.Main.Current);
        Assert.Equal(["Ann", "Bob"], profiles.Profiles.Select(p => p.Name));
        await host.UntilAsync(() => host.FocusedKey == bob.ProfileId, "the last used profile focused");

        // Left moves focus from Bob to Ann and Accept seats her. Home then shows her initial, and
        // the account store's current account becomes Ann's.
        await host.PressAsync(NavAction.Left, NavAction.Accept);

        await host.UntilAsync(() => host.Main.Current is HomeViewModel, "Home");
        Assert.Equal("A", ((HomeViewModel)host.Main.Current!).Profile.Initial);
        Assert.Equal(ann.ProfileId, (await host.Get<AccountStore>().GetCurrentAsync(None))?.ProfileId);
    }

    [AvaloniaFact]
    public async Task Home_lists_the_recent_games_of_the_game_folder_and_opens_the_Library()
    {
        using var host = new CartridgeHost();
        var games = await host.AddGamesAsync("Alpha Racer", "Star Quest");
        // Only Star Quest has play history, so Home puts it ahead of Alpha Racer, with the LIBRARY
        // entry last.
        await RecordPlayAsync(host, await host.SignInAsync(), games.Single(g => g.Title == "Star Quest").Id, TimeSpan.FromMinutes(30), DateTimeOffset.Now);
        await host.OpenAsync();
        await host.UntilAsync(() => host.Main.Current is HomeViewModel, "Home");
        var home = (HomeViewModel)host.Main.Current!;

        Assert.Equal(["Star Quest", "Alpha Racer", "LIBRARY"], home.Entries.Select(e => e.Title));
        await host.UntilAsync(() => host.FocusedKey == home.Entries[0].Key, "the first game focused");
        Assert.Equal("Star Quest", home.HeroTitle);
        Assert.Contains("Star Quest", host.Texts);

        // Moving focus changes the hero to the newly focused game.
        await host.PressAsync(NavAction.Right);
        Assert.Equal("Alpha Racer", home.HeroTitle);

        // The Library here lists both games in title order, with one GameTile drawn for each.
        var library = await host.OpenLibraryAsync();
        Assert.Equal(["Alpha Racer", "Star Quest"], library.Games.Select(g => g.Title));
        Assert.Equal(2, host.Window.GetVisualDescendants().OfType<GameTile>().Count());
    }

    [AvaloniaFact]
    public async Task Typing_in_the_Library_search_filters_the_games_and_says_when_none_match()
    {
        using var host = await CartridgeHost.AtHomeAsync("Alpha Racer", "Star Quest", "Star Racer");
        var library = await host.OpenLibraryAsync();
        // The search box is the screen's only PillTextBox; focusing it lets KeyTextInput type into
        // it as a keyboard would.
        var search = host.Window.GetVisualDescendants().OfType<PillTextBox>().Single();
        search.Focus();

        host.Window.KeyTextInput("racer");
        await host.SettleAsync();
        Assert.Equal(["Alpha Racer", "Star Racer"], library.Games.Select(g => g.Title));
        Assert.Equal(["Alpha Racer", "Star Racer"], host.Window.GetVisualDescendants().OfType<GameTile>().Select(t => t.Title));
        Assert.Contains("2 games", host.Texts);

        // This input is added to the text already typed, and no title contains the combined text,
        // so the empty state with its two lines shows.
        host.Window.KeyTextInput("zzz");
        await host.SettleAsync();
        Assert.True(library.IsEmpty);
        Assert.Contains("No games found", host.Texts);
        Assert.Contains("Try a different search.", host.Texts);
    }

    [AvaloniaFact]
    public async Task The_game_page_opens_with_its_play_time_lines()
    {
        using var host = new CartridgeHost();
        var quest = (await host.AddGamesAsync("Star Quest")).Single();
        // The session ends at a fixed UTC time, and the expected line converts it to local time
        // because the date shown depends on the machine's time zone.
        var played = new DateTimeOffset(2026, 3, 14, 20, 0, 0, TimeSpan.Zero);
        await RecordPlayAsync(host, await host.SignInAsync(), quest.Id, TimeSpan.FromMinutes(90), played);
        await host.OpenAsync();
        await host.UntilAsync(() => host.FocusedKey == quest.Id, "Home with the game focused");

        await host.PressAsync(NavAction.Accept);

        // The page loads its play time after it appears, so the wait is for TotalPlaytime to be
        // filled rather than only for the page.
        await host.UntilAsync(() => host.Main.Current is GameViewModel { TotalPlaytime.Length: > 0 }, "the game page");
        var game = (GameViewModel)host.Main.Current!;
        Assert.Equal("Star Quest", game.Title);
        Assert.Equal("Last played: " + played.ToLocalTime().ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture), game.LastPlayed);
        // 90 minutes is shown split into hours and minutes.
        Assert.Equal("Total playtime: 1 h 30 min", game.TotalPlaytime);
        Assert.Contains(game.LastPlayed, host.Texts);
        Assert.Contains(game.TotalPlaytime, host.Texts);
    }

    [AvaloniaFact]
    public async Task The_game_s_Saves_screen_lists_its_playthroughs_and_Start_a_new_playthrough()
    {
        using var host = new CartridgeHost();
        var quest = (await host.AddGamesAsync("Star Quest")).Single();
        var account = await host.SignInAsync();
        await host.Get<GameOverrideStore>().SetSaveFolderAsync(quest.Id, quest.Folder, None);   // as the Games page sets it
        // Main run is created with true and Speedrun with false; the asserts below expect Main run
        // as the page's playthrough and as the current choice.
        await host.Get<IPlaythroughClient>().CreateAsync(account, quest.Id, new CreatePlaythroughRequest("Main run", true), None);
        await host.Get<IPlaythroughClient>().CreateAsync(account, quest.Id, new CreatePlaythroughRequest("Speedrun", false), None);
        await host.OpenAsync();
        await host.UntilAsync(() => host.FocusedKey == quest.Id, "Home with the game focused");
        await host.PressAsync(NavAction.Accept);
        await host.UntilAsync(() => host.Main.Current is GameViewModel { CanOpenSaves: true }, "the game page offering Saves");
        Assert.Equal("Main run", ((GameViewModel)host.Main.Current!).Playthrough);

        // Right moves focus to the Saves button and Accept opens it.
        await host.PressAsync(NavAction.Right, NavAction.Accept);

        await host.UntilAsync(() => host.Main.Current is SavesViewModel { Choices.Count: > 0 }, "the Saves screen");
        var saves = (SavesViewModel)host.Main.Current!;
        // The two playthroughs come in the order they were made, followed by the entry that starts
        // a new one.
        Assert.Equal(["Main run", "Speedrun", "Start a new playthrough"], saves.Choices.Select(c => c.Name));
        Assert.True(saves.Choices[0].IsCurrent);
        Assert.Contains("Start a new playthrough", host.Texts);
        await host.PressAsync(NavAction.Back);
        await host.UntilAsync(() => host.Main.Current is GameViewModel, "back on the game page");
    }

    [AvaloniaFact]
    public async Task The_PIN_screen_refuses_a_wrong_PIN_and_accepts_the_right_one()
    {
        using var host = new CartridgeHost();
        // Cara is written straight into the household cache with a PIN hashed at 1000 iterations,
        // which keeps hashing quick in a test.
        await host.Get<HouseholdCache>().ReplaceAsync(host.Hub.Url,
            [new KnownPerson(host.Hub.Url, Guid.NewGuid(), "Cara", "cara", true, PinCodes.Create("1234", iterations: 1000), [])], None);
        await host.OpenAsync();
        await host.UntilAsync(() => host.FocusedKey == "cara", "Profiles with Cara focused");

        await host.PressAsync(NavAction.Accept);
        await host.UntilAsync(() => host.Main.Current is PinScreenViewModel, "the PIN screen");
        var pin = (PinScreenViewModel)host.Main.Current!;
        Assert.Equal("Enter PIN for Cara", pin.Title);

        // Each digit is typed with the pad action that stands for it. After four wrong digits the
        // screen stays put, shows the error and empties what was typed.
        await host.PressAsync(Digits("9999"));
        await host.UntilAsync(() => pin.HasError, "the wrong PIN refused");
        Assert.Equal(PinOutcome.WrongPinText, pin.Error);
        Assert.Contains(PinOutcome.WrongPinText, host.Texts);
        Assert.Same(pin, host.Main.Current);
        Assert.Empty(pin.Pin);

        await host.PressAsync(Digits("1234"));
        await host.UntilAsync(() => host.Main.Current is HomeViewModel, "Home after the right PIN");
        Assert.Equal("C", ((HomeViewModel)host.Main.Current!).Profile.Initial);
    }

    [AvaloniaFact]
    public async Task The_quick_menu_closes_the_running_game_before_it_puts_the_PC_to_sleep()
    {
        using var host = await CartridgeHost.AtHomeAsync("Star Quest");
        var quest = (await host.Get<InstalledGames>().ListAsync(None)).Single();
        // Copying /bin/sleep over the game's executable gives a real process that runs from the
        // game folder; the launch option 2 keeps it alive for two seconds, long enough to reach
        // the menu.
        File.Copy("/bin/sleep", quest.Executable, overwrite: true);   // a game whose own process runs from its folder
        await host.Get<GameOverrideStore>().SetLaunchOptionsAsync(quest.Id, "2", None);
        // Not awaited: the task completes when the game's process ends, which the last part of the
        // test checks.
        var playing = host.Get<GameSessionRunner>().RunAsync((await host.Get<InstalledGames>().ListAsync(None)).Single(), None);
        await host.UntilAsync(() => host.Get<GamePlayer>().IsRunningAsync(quest, None).Result, "the game running");
        var menu = host.Get<QuickMenuViewModel>();
        var power = ((StandInPowerActions)host.Get<IPowerActions>()).Requested;

        await host.PressAsync(NavAction.Menu);
        await host.UntilAsync(() => host.FocusedKey == "exit", "the menu's first button focused");
        // Down twice moves from Exit to Sleep. Accepting while the game runs asks a question
        // instead of sleeping.
        await host.PressAsync(NavAction.Down, NavAction.Down, NavAction.Accept);
        await host.UntilAsync(() => menu.Items.Any(i => i.Key == "confirm"), "the question");
        Assert.Equal("Star Quest is still running", menu.Title);
        Assert.Contains("Close Star Quest first", host.Texts);
        // Back dismisses the question without acting: focus returns to Sleep and no power request
        // is recorded.
        await host.PressAsync(NavAction.Back);
        await host.UntilAsync(() => host.FocusedKey == "sleep", "focus back on Sleep");
        Assert.Empty(power.Items);

        await host.PressAsync(NavAction.Accept);
        await host.UntilAsync(() => host.FocusedKey == "confirm", "the question again");
        // Confirming closes the game and then requests sleep. The session task having completed by
        // the time the request is seen shows the game was closed first.
        await host.PressAsync(NavAction.Accept);

        await host.UntilAsync(() => power.Items.Count > 0, "the PC put to sleep");
        Assert.True(playing.IsCompleted);
        Assert.Equal([PowerAction.Sleep], power.Items);
        // The menu closes itself once the action is carried out.
        Assert.False(menu.IsOpen);
    }

    /// <summary>The pad buttons that type a PIN's digits.</summary>
    private static NavAction[] Digits(string pin) =>
        [.. pin.Select(d => Enum.GetValues<NavAction>().First(a => PadInputs.DigitOf(a) == d))];
}
