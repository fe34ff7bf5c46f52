/*
 * These tests drive the app's own Settings page, which OpenAsync opens with the shell window
 * shown. Most of them change a value on the page, press Save, and then check the settings store
 * together with the place the setting takes effect: the PC settings applier, the run key, the
 * display list or the Cartridge window. Two of them check page behaviour on its own, namely the
 * search filter on the view and the two-press forget of a display.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using ZaldeTro.App.Shell;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Tests.Support;
using static ZaldeTro.Tests.Support.Steps;
using ZaldeTro.Ui;

namespace ZaldeTro.Tests.Kit;

public class SettingsPageTests
{
    [AvaloniaFact]
    public async Task A_changed_switch_is_saved_and_applied()
    {
        using var host = new AppHost();
        var page = await OpenAsync(host);

        page.StartWithSystem.Value = true;
        page.RunInBackground.Value = false;
        await page.SaveCommand.ExecuteAsync(null);

        // The new value must be stored and also pushed to the applier, without a restart.
        Assert.False((await host.Get<SettingsStore>().LoadAsync(default)).RunInBackground);
        Assert.False(host.Get<PcSettingsApplier>().RunInBackground);
        // Turning on start-with-system writes a run entry that starts the running executable,
        // quoted, with --background.
        Assert.Equal($"\"{Environment.ProcessPath}\" --background", host.Get<IRunKey>().Read("ZaldeTro"));
        Assert.False(page.RunInBackground.Saved);
        // The entry is written to the real run key, so it is removed again before the test ends.
        host.Get<IRunKey>().Delete("ZaldeTro");
    }

    [AvaloniaFact]
    public async Task The_search_hides_the_accordions_that_do_not_match()
    {
        using var host = new AppHost();
        var view = new SettingsView { DataContext = await OpenAsync(host) };
        // The view is put in a shown window so that it is attached and the accordions' IsVisible
        // reflects the query.
        new Window { Content = view }.Show();

        ((SettingsViewModel)view.DataContext).Query = "guide";

        var shown = view.GetLogicalDescendants().OfType<SettingsAccordion>().Where(a => a.IsVisible).Select(a => a.Title);
        Assert.Equal(["Controller"], shown);
    }

    [AvaloniaFact]
    public async Task A_display_s_name_and_TV_are_saved()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        await host.SignInWithTvAsync(hub.Url);
        var page = await OpenAsync(host);

        var display = page.Displays[0];
        display.Name = "Den";
        display.Tv.Value = "Den Tv";
        // The page loads TV choices from the hub after it opens, so the test waits until it is
        // idle before saving.
        await Until(() => !page.IsBusy, 200);
        await page.SaveCommand.ExecuteAsync(null);

        var saved = await host.Get<SettingsStore>().LoadAsync(default);
        Assert.Equal("Den", saved.DisplayNames[display.Display.Id]);
        // The chosen TV is stored as the entity id "media_player.den_tv" with an empty second
        // value, not as its display text.
        Assert.Equal(new DisplayTelevision("media_player.den_tv", ""), saved.DisplayTelevisions[display.Display.Id]);
        // The saved name also becomes the display's label on the page.
        Assert.Equal("Den", page.Displays[0].Display.Label);
    }

    [AvaloniaFact]
    public async Task The_window_mode_chosen_is_what_the_Cartridge_window_uses_next()
    {
        using var host = new AppHost();
        var page = await OpenAsync(host);

        page.WindowMode.Value = "Borderless, the size of the display";
        await page.SaveCommand.ExecuteAsync(null);
        // Entering the Cartridge is what reads the saved window mode and applies it to the shell
        // window.
        await host.Get<IAppModeSwitcher>().EnterCartridgeAsync();

        var window = host.Get<ShellWindow>();
        await Until(() => window.WindowDecorations == WindowDecorations.None, 200);
        Assert.Equal(WindowState.Normal, window.WindowState);
    }

    [AvaloniaFact]
    public async Task An_offline_display_is_forgotten_only_on_the_second_press()
    {
        using var host = new AppHost();
        // A known display that is not among the connected screens is seeded, together with a name
        // for it, so that the page lists it as offline.
        await host.Get<SettingsStore>().SaveAsync(AppSettings.Default with
        {
            KnownDisplays = [new KnownDisplay("Old TV", "Old TV", "1920x1080")],
            DisplayNames = new Dictionary<string, string> { ["Old TV"] = "Den" },
        }, default);
        var page = await OpenAsync(host);
        var old = page.Displays.Single(d => d.Display.Id == "Old TV");

        // The first Forget press only arms it, so the display stays listed.
        await page.ForgetCommand.ExecuteAsync(old);
        Assert.Contains(page.Displays, d => d.Display.Id == "Old TV");
        await page.ForgetCommand.ExecuteAsync(old);

        Assert.DoesNotContain(page.Displays, d => d.Display.Id == "Old TV");
        // Forgetting the display also drops the name saved for it.
        Assert.Empty((await host.Get<SettingsStore>().LoadAsync(default)).DisplayNames);
    }

    // The page as the app builds it, opened under the main window, whose screens are the displays.
    private static async Task<SettingsViewModel> OpenAsync(AppHost host)
    {
        host.Get<ShellWindow>().Show();
        var page = host.Get<IEnumerable<KitPage>>().OfType<SettingsViewModel>().Single();
        await page.ActivateAsync();
        return page;
    }
}
