using Avalonia.Headless.XUnit;
using ZaldeTro.App.Shell;
using ZaldeTro.Cartridge;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Kit.Device;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.App;

public class CompositionTests
{
    [AvaloniaFact]
    public void The_app_s_provider_resolves_every_service_the_app_asks_for()
    {
        using var host = new AppHost();

        Assert.NotNull(host.Get<ShellWindow>());
        Assert.NotNull(host.Get<AppShell>());
        Assert.NotNull(host.Get<IAppModeSwitcher>());
        Assert.NotNull(host.Get<DeviceHost>());
        Assert.NotNull(host.Get<WindowsPowerEvents>());
        Assert.NotNull(host.Get<SaveSyncOnConnect>());
        Assert.NotNull(host.Get<DeviceNameRefresh>());
        Assert.NotNull(host.Get<AppTray>());
        Assert.NotNull(host.Get<KitView>());
        Assert.NotNull(host.Get<CartridgeView>());
    }
}
