using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.Core;

namespace ZaldeTro.Tests.Core;

public class CartridgeLifecycleTests
{
    private sealed class OneDisplay : IDevicePlatform
    {
        public string MacAddress() => "00-11-22-33-44-55";
        public IReadOnlyList<LocalDisplay> Displays() => [new("tv", "TV", "TV", 0, 0, 1920, 1080)];
        public bool Sleep() => false;
    }

    [Fact]
    public async Task Opening_applies_the_layout_and_turns_the_tv_on_and_closing_releases_both()
    {
        using var host = new CoreHost(services => services
            .AddSingleton<CartridgeLifecycle>().AddSingleton<CartridgeLayout>()
            .AddSingleton<TelevisionSwitch>().AddSingleton<TelevisionApi>()
            .AddSingleton<IDevicePlatform, OneDisplay>());
        await host.SignInAsync();
        await host.Get<SettingsStore>().UpdateAsync(
            s => s with { Television = new TelevisionSettings(TurnOnWhenOpening: true, TurnOffWhenClosing: true) },
            CancellationToken.None);
        var lifecycle = host.Get<CartridgeLifecycle>();

        Assert.True(await lifecycle.SwitchAsync(on: true, "tv"));
        Assert.True(await lifecycle.SwitchAsync(on: false, "tv"));

        Assert.Equal([(LayoutMode.Extend, true), (LayoutMode.PcOnly, false)], host.Layout.Applied);
        Assert.Equal(["POST /api/television/on", "POST /api/television/off"], host.Http.Requests);
    }
}
