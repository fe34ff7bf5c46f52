/*
 * Drives the app's controller features with scripted pad frames and checks what they send to the
 * desktop and how they switch between Kit and Cartridge. PadRig is the reader ControllerFeatures
 * polls, reporting one Xbox pad whose state is whatever frame PadAsync last set. Each frame runs
 * one feature round, drains the UI dispatcher, then waits 30 ms. The tests then read the recorded
 * input lines, the app mode, the Game Bar setting and the desktop keyboard.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.App.Shell;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;
using ZaldeTro.WindowsStandIns;

namespace ZaldeTro.Tests.Controller;

/// <summary>
/// The app's own controller features (<see cref="AppHost"/>) joined by <see cref="ControllerFeatures"/> to a pad made
/// here, one round per frame, 30 ms apart as <c>ControllerTicker</c> runs them; what reaches the desktop is what the
/// input stand-in recorded.
/// </summary>
public sealed class PadRig : IControllerReader, IDisposable
{
    /// <summary>
    /// The frame every Read reports until PadAsync replaces it.
    /// </summary>
    private ControllerFrame _frame;

    public PadRig() => Features = new ControllerFeatures(Host.Services.GetServices<IControllerFeature>(), this);

    public AppHost Host { get; } = new();
    public ControllerFeatures Features { get; }
    /// <summary>
    /// Each recorded line is one desktop input, such as a move with its x and y or a left button
    /// going down or up, in the order sent.
    /// </summary>
    public IReadOnlyList<string> Sent => ((StandInDesktopInput)Host.Get<IDesktopInput>()).Sent.Items;
    public StandInForegroundApp Front => (StandInForegroundApp)Host.Get<IForegroundApp>();
    public IAppModeSwitcher Mode => Host.Get<IAppModeSwitcher>();

    public IReadOnlyList<ControllerPad> Read() => [new ControllerPad(0, ControllerKind.Xbox, _frame)];

    /// <summary>Applies the saved settings after <paramref name="change"/>, as the Kit's settings page does.</summary>
    public Task SetAsync(Func<AppSettings, AppSettings> change) =>
        Host.Get<PcSettingsApplier>().ChangeAsync(change, CancellationToken.None);

    /// <summary>Applies the saved settings, as the app does at start.</summary>
    public Task StartAsync() => Host.Get<PcSettingsApplier>().ApplyAsync(CancellationToken.None);

    public async Task PadAsync(params ControllerFrame[] frames)
    {
        foreach (var frame in frames)
        {
            _frame = frame;
            await Features.RoundAsync();
            // Runs work the round posted to the UI thread, such as showing a window, before the
            // next frame or an assertion looks at it.
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(30);
        }
    }

    public void Dispose() => Host.Dispose();
}

public class ControllerFeatureTests
{
    private static readonly ControllerFrame None = new(), Guide = new(Guide: true);

    [AvaloniaFact]
    public async Task A_Guide_tap_enters_the_Cartridge_with_Game_Bar_s_shortcut_taken_over_and_given_back()
    {
        using var rig = new PadRig();
        var gameBar = rig.Host.Get<IGameBarSetting>();
        var before = gameBar.Read();

        // With the setting off, a tap neither enters the Cartridge nor touches the Game Bar value.
        await rig.SetAsync(s => s with { OpenCartridgeWithGuide = false });
        await rig.PadAsync(Guide, None);
        Assert.Equal(AppMode.Kit, rig.Mode.Mode);
        Assert.Equal(before, gameBar.Read());

        await rig.SetAsync(s => s with { OpenCartridgeWithGuide = true });
        // Turning the setting on leaves the Game Bar setting reading 0, taking its Guide shortcut
        // over.
        Assert.Equal(0, gameBar.Read());
        await rig.PadAsync(Guide);
        // Guide held for about 800 ms before release counts as a hold, not a tap, so the mode
        // stays Kit.
        await Task.Delay(800);
        await rig.PadAsync(None);
        Assert.Equal(AppMode.Kit, rig.Mode.Mode);

        await rig.PadAsync(Guide, None);
        Assert.Equal(AppMode.Cartridge, rig.Mode.Mode);

        // Releasing the settings puts back the Game Bar value read at the start.
        await rig.Host.Get<PcSettingsApplier>().ReleaseAsync(CancellationToken.None);
        Assert.Equal(before, gameBar.Read());
    }

    [AvaloniaFact]
    public async Task A_stick_push_moves_the_pointer_South_clicks_and_Start_shows_the_Kit()
    {
        using var rig = new PadRig();
        rig.Host.Get<WindowPresenter>().Attach();
        rig.Front.Current = new ForegroundWindow("notepad", "Notepad", "Untitled - Notepad");
        await rig.StartAsync();

        await rig.PadAsync(None, new(LeftX: 1), new(LeftX: 1), new(South: true), None, new(Start: true), None);

        // Stick moves come first; each must have a positive x and a zero y, since only LeftX was
        // pushed.
        var moves = rig.Sent.TakeWhile(line => line.StartsWith("move ")).ToList();
        Assert.NotEmpty(moves);
        Assert.All(moves, line => Assert.Matches(@"^move [1-9]\d* 0$", line));
        // After the moves come exactly one left press and release for South; Start sends no input
        // but shows the shell window with the Kit.
        Assert.Equal(["button left down", "button left up"], rig.Sent.Skip(moves.Count));
        Assert.True(rig.Host.Get<ShellWindow>().IsVisible);
        Assert.Equal(AppMode.Kit, rig.Host.Get<WindowContent>().Current);
    }

    [AvaloniaFact]
    public async Task The_keyboard_opened_by_North_types_a_letter_and_Done_closes_it()
    {
        using var rig = new PadRig();
        var keyboard = rig.Host.Get<IDesktopKeyboard>();
        await rig.StartAsync();

        await rig.PadAsync(None, new(North: true), None);
        Assert.True(keyboard.IsOpen);
        // While the keyboard is open South types the selected key instead of clicking, and Start
        // closes it; after that South clicks again.
        await rig.PadAsync(new(South: true), None, new(Start: true));
        Assert.False(keyboard.IsOpen);
        await rig.PadAsync(None, new(South: true), None);

        Assert.Equal(["text q", "button left down", "button left up"], rig.Sent);
    }

    [AvaloniaFact]
    public async Task Nothing_is_sent_while_the_Cartridge_is_open_or_the_setting_is_off()
    {
        using var rig = new PadRig();
        ControllerFrame[] pressing = [None, new(LeftX: 1, South: true), new(North: true), None];

        // The same presses run twice: once with desktop control off, once with it on but the
        // Cartridge open and its own window in front.
        await rig.SetAsync(s => s with { ControlWindowsWithController = false });
        await rig.PadAsync(pressing);

        await rig.SetAsync(s => s with { ControlWindowsWithController = true });
        await rig.Mode.EnterCartridgeAsync();
        rig.Front.Current = new ForegroundWindow("ZaldeTro", "Avalonia-1", "ZaldeTro");
        await rig.PadAsync(pressing);

        Assert.Empty(rig.Sent);
        Assert.False(rig.Host.Get<IDesktopKeyboard>().IsOpen);
    }

    [AvaloniaFact]
    public async Task A_running_game_and_native_surfaces_hold_the_pad_back_until_Windows_navigation_is_off()
    {
        using var rig = new PadRig();
        var navigation = rig.Host.Get<IControllerNavigationSetting>();
        var state = rig.Host.Get<DeviceStateSource>();
        ControllerFrame[] click = [None, new(South: true), None];
        await rig.StartAsync();
        try
        {
            // A running game holds the pad back, as does a Game Bar window in front and, while
            // Windows controller navigation is on, the taskbar.
            state.Set(state.Current with { CurrentGameId = "game" });
            await rig.PadAsync(click);
            state.Set(state.Current with { CurrentGameId = null });

            rig.Front.Current = new ForegroundWindow("GameBar", "ApplicationFrameWindow", "Game Bar");
            await rig.PadAsync(click);

            navigation.Write(1);
            rig.Host.Get<WindowsControllerNavigation>().Refresh();
            rig.Front.Current = new ForegroundWindow("explorer", "Shell_TrayWnd", "");
            await rig.PadAsync(click);
            Assert.Empty(rig.Sent);

            // Only once navigation is off and Refresh has reread it does the click reach the
            // desktop, and the earlier rounds added nothing.
            navigation.Write(0);
            rig.Host.Get<WindowsControllerNavigation>().Refresh();
            await rig.PadAsync(click);
            Assert.Equal(["button left down", "button left up"], rig.Sent);
        }
        finally
        {
            // Removes the navigation value the test wrote, even when an assertion failed.
            navigation.Delete();
        }
    }
}
