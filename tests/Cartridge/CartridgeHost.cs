using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ZaldeTro.App.Shell;
using ZaldeTro.Cartridge;
using ZaldeTro.Cartridge.Input;
using ZaldeTro.Cartridge.Screens;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;
using ZaldeTro.Ui;

namespace ZaldeTro.Tests.Cartridge;

/// <summary>
/// The app as it builds itself (<see cref="AppHost"/>) beside the hub stand-in, its Cartridge entered as the app enters
/// it, in the app's own window on the headless platform; pad actions are handed to the router as the pad poller does.
/// </summary>
public sealed class CartridgeHost : IDisposable
{
    public HubStandIn Hub { get; } = new();
    public AppHost App { get; } = new();
    public string Games => Path.Combine(App.Root, "games");
    public Window Window => Get<ShellWindow>();
    public MainViewModel Main => Get<MainViewModel>();

    public T Get<T>() where T : notnull => App.Get<T>();

    /// <summary>Ann, the hub's administrator, signed in on this PC.</summary>
    public Task<Account> SignInAsync() => App.SignInAdminAsync(Hub.Url, "ann@example.test", "Ann", "Ann-Pass-1234");

    /// <summary>Makes a game folder per title in <see cref="Games"/> and sets it as the game folder.</summary>
    public async Task<IReadOnlyList<Game>> AddGamesAsync(params string[] titles)
    {
        foreach (var title in titles) Steps.MakeGame(Games, title, title.Replace(" ", "") + ".exe");
        await Get<SettingsStore>().SaveAsync(new AppSettings([Games]), CancellationToken.None);
        return await Get<InstalledGames>().ListAsync(CancellationToken.None);
    }

    /// <summary>Enters the Cartridge as the app does, and waits for its first screen.</summary>
    public async Task OpenAsync()
    {
        await Get<IAppModeSwitcher>().EnterCartridgeAsync();
        await UntilAsync(() => Main.Current is not null, "the first screen");
        await SettleAsync();
    }

    /// <summary>The Cartridge opened on Home over a game folder of <paramref name="games"/>, Ann the only profile.</summary>
    public static async Task<CartridgeHost> AtHomeAsync(params string[] games)
    {
        var host = new CartridgeHost();
        await host.AddGamesAsync(games);
        await host.SignInAsync();
        await host.OpenAsync();
        await host.UntilAsync(() => host.Main.Current is HomeViewModel, "Home, the only profile being seated");
        return host;
    }

    /// <summary>Goes from Home to the Library with the pad.</summary>
    public async Task<LibraryViewModel> OpenLibraryAsync()
    {
        for (var i = 0; i < 8 && FocusedKey != "library"; i++) await PressAsync(NavAction.Right);
        await PressAsync(NavAction.Accept);
        await UntilAsync(() => Main.Current is LibraryViewModel, "the Library");
        return (LibraryViewModel)Main.Current!;
    }

    /// <summary>Presses pad actions one after another, as the pad poller hands them to the router.</summary>
    public async Task PressAsync(params NavAction[] actions)
    {
        foreach (var action in actions)
        {
            await Get<InputRouter>().HandleAsync(action, Window);
            await SettleAsync();
        }
    }

    public string? FocusedKey =>
        (Window.FocusManager?.GetFocusedElement() as Control)?.GetSelfAndVisualAncestors()
            .OfType<Control>().Select(FocusKeys.GetKey).FirstOrDefault(k => k is not null);

    /// <summary>The visible text blocks of the current screen.</summary>
    public IReadOnlyList<string> Texts => Window.GetVisualDescendants().OfType<TextBlock>()
        .Where(t => t.IsEffectivelyVisible && !string.IsNullOrEmpty(t.Text)).Select(t => t.Text!).ToList();

    public async Task UntilAsync(Func<bool> condition, string what)
    {
        for (var i = 0; i < 200 && !condition(); i++) await SettleAsync();
        Assert.True(condition(), $"Waited in vain for {what} (on {Main.Current?.GetType().Name}, focus {FocusedKey})");
    }

    public async Task SettleAsync()
    {
        for (var i = 0; i < 3; i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
        Dispatcher.UIThread.RunJobs();
    }

    public void Dispose()
    {
        Window.Close();
        App.Dispose();
        Hub.Dispose();
    }
}
