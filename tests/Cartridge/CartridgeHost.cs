using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.Cartridge;
using ZaldeTro.Cartridge.Input;
using ZaldeTro.Core;
using ZaldeTro.Tests.Core;
using ZaldeTro.Ui;

namespace ZaldeTro.Tests.Cartridge;

/// <summary>
/// The Cartridge as the app joins it: <see cref="CoreServices.AddCoreServices"/> (through <see cref="CoreHost"/>,
/// whose hub, HTTP, Ludusavi and token seams it keeps) and <see cref="CartridgeServices.AddCartridge"/>, with only
/// the app's mode switch, the Kit's sign-in, power and the pads replaced; shown in a headless window.
/// </summary>
public sealed class CartridgeHost : IDisposable, IAppModeSwitcher, IKitSignIn, IPowerActions, IControllerReader
{
    private Window? _window;

    public CartridgeHost() => Core = new CoreHost(services => services
        .AddCartridge()
        .AddSingleton<IAppModeSwitcher>(this)
        .AddSingleton<IKitSignIn>(this)
        .AddSingleton<IPowerActions>(this)
        .AddSingleton<IControllerReader>(this));

    public CoreHost Core { get; }
    public string Games => Path.Combine(Core.Root, "games");
    public List<PowerAction> PowerRun { get; } = [];
    public Window Window => _window ?? throw new InvalidOperationException("Call OpenAsync first.");
    public MainViewModel Main => Get<MainViewModel>();

    public T Get<T>() where T : notnull => Core.Get<T>();

    /// <summary>Makes a game folder per title in <see cref="Games"/> and sets it as the game folder.</summary>
    public async Task<IReadOnlyList<Game>> AddGamesAsync(params string[] titles)
    {
        foreach (var title in titles) CoreHost.MakeGame(Games, title, title.Replace(" ", "") + ".exe");
        await Get<SettingsStore>().SaveAsync(new AppSettings([Games]), CancellationToken.None);
        return await Get<InstalledGames>().ListAsync(CancellationToken.None);
    }

    /// <summary>Shows the Cartridge in a window, as the shell mounts it, and waits for its first screen.</summary>
    public async Task OpenAsync()
    {
        _window = new Window { Width = 1920, Height = 1080, Content = Get<CartridgeView>() };
        _window.Show();
        await UntilAsync(() => Main.Current is not null, "the first screen");
        await SettleAsync();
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
        _window?.Close();
        Core.Dispose();
    }

    AppMode IAppModeSwitcher.Mode => AppMode.Cartridge;
    Task IAppModeSwitcher.EnterCartridgeAsync(LocalDisplay? on) => Task.CompletedTask;
    Task IAppModeSwitcher.LeaveCartridgeAsync() => Task.CompletedTask;
    Task IAppModeSwitcher.OpenKitAsync() => Task.CompletedTask;
    void IKitSignIn.Begin(string serverUrl) { }

    Task<bool> IPowerActions.RunAsync(PowerAction action, CancellationToken ct)
    {
        PowerRun.Add(action);
        return Task.FromResult(true);
    }

    IReadOnlyList<ControllerPad> IControllerReader.Read() => [];
}
