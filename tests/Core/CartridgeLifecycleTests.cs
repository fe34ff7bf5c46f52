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
        var admin = await host.SignInAdminAsync(hub.Url, "ann@example.test", "Ann", "Den-Pass-1234");
        await host.Get<ServerConfigStore>().SaveAsync(admin, c => ApiResult<SystemConfig>.Ok(c with
        {
            HomeAssistant = c.HomeAssistant with { Enabled = true, BaseUrl = "http://127.0.0.1:8123", Token = "t", TvEntityId = "media_player.den_tv", TvInput = "HDMI 1" },
        }), default);
        await host.Get<SettingsStore>().UpdateAsync(
            s => s with { Television = new TelevisionSettings(TurnOnWhenOpening: true, TurnOffWhenClosing: true) }, default);
        var mode = host.Get<IAppModeSwitcher>();
        async Task<string?> TvInputAsync() => (await host.Get<TelevisionApi>().StatusAsync(admin, default)).Value?.Input;

        await mode.EnterCartridgeAsync();
        Assert.Equal("HDMI 1", await TvInputAsync());
        await mode.LeaveCartridgeAsync();
        Assert.Equal("", await TvInputAsync());

        var layout = ((StandInDisplayLayout)host.Get<IDisplayLayout>()).Applied.Items;
        Assert.Equal([(LayoutMode.Extend, true), (LayoutMode.PcOnly, false)], layout.Select(r => (r.Mode, r.Opening)));
        Assert.Empty(host.Get<TelevisionSwitch>().Problem);
    }
}
