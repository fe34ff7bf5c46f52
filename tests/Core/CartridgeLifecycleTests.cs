/*
 * Checks that entering the Cartridge, with the TV set to turn on at opening and off at closing,
 * switches the hub's TV to the PC input and applies an extended display layout. Leaving clears the
 * input and applies the PC-only layout, with no TV problem recorded.
 */
using Avalonia.Headless.XUnit;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;
using ZaldeTro.WindowsStandIns;

namespace ZaldeTro.Tests.Core;

public class CartridgeLifecycleTests
{
    [AvaloniaFact]
    public async Task Entering_the_Cartridge_applies_the_layout_and_turns_the_tv_on_and_leaving_releases_both()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var admin = await host.SignInWithTvAsync(hub.Url);
        await host.Get<SettingsStore>().UpdateAsync(
            s => s with { Television = new TelevisionSettings(TurnOnWhenOpening: true, TurnOffWhenClosing: true) }, default);
        var mode = host.Get<IAppModeSwitcher>();
        async Task<string?> TvInputAsync() => (await host.Get<TelevisionApi>().StatusAsync(admin, default)).Value?.Input;

        await mode.EnterCartridgeAsync();
        Assert.Equal("PC", await TvInputAsync());   // the hub's TV input
        await mode.LeaveCartridgeAsync();
        Assert.Equal("", await TvInputAsync());

        var layout = ((StandInDisplayLayout)host.Get<IDisplayLayout>()).Applied.Items;
        // Layouts are recorded in order: extend when opening, PC only when closing.
        Assert.Equal([(LayoutMode.Extend, true), (LayoutMode.PcOnly, false)], layout.Select(r => (r.Mode, r.Opening)));
        Assert.Empty(host.Get<TelevisionSwitch>().Problem);
    }
}
