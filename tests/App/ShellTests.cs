using Avalonia.Headless.XUnit;
using ZaldeTro.App.Shell;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.App;

public class ShellTests
{
    [AvaloniaFact]
    public async Task Open_cartridge_at_launch_enters_the_Cartridge_and_the_device_state_says_so()
    {
        using var host = new AppHost();
        var mode = host.Get<IAppModeSwitcher>();

        Assert.True(await host.Get<LaunchRequests>().RunAsync(["--open-cartridge"]));

        Assert.Equal(AppMode.Cartridge, mode.Mode);
        Assert.Equal(AppMode.Cartridge, host.Get<WindowContent>().Current);
        Assert.True(host.Get<DeviceStateSource>().Current.CartridgeOpen);
        Assert.False(await host.Get<LaunchRequests>().RunAsync(["--background"]));
    }

    [AvaloniaFact]
    public async Task Leaving_the_Cartridge_hides_to_the_tray_unless_the_Kit_was_showing()
    {
        using var host = new AppHost();
        var mode = host.Get<IAppModeSwitcher>();
        var window = host.Get<ShellWindow>();

        await mode.EnterCartridgeAsync();
        await mode.LeaveCartridgeAsync();
        Assert.False(window.IsVisible);
        Assert.False(host.Get<DeviceStateSource>().Current.CartridgeOpen);

        await mode.OpenKitAsync();
        await mode.EnterCartridgeAsync();
        await mode.LeaveCartridgeAsync();
        Assert.True(window.IsVisible);
        Assert.Equal(AppMode.Kit, host.Get<WindowContent>().Current);
    }

    [AvaloniaFact]
    public async Task The_app_controller_opens_the_Cartridge_and_a_local_app_and_refuses_an_unknown_one()
    {
        using var host = new AppHost();
        var apps = host.Get<IAppController>();
        var program = Path.Combine(host.Root, "marker.exe");
        File.WriteAllText(program, "#!/bin/sh\ntouch \"$(dirname \"$0\")/ran\"\n");
        File.SetUnixFileMode(program, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var added = (await apps.AddFileAsync(program, CancellationToken.None)).App!;

        Assert.Null(await apps.OpenAsync(DeviceProtocol.CartridgeAppId, "", CancellationToken.None));
        Assert.Equal(AppMode.Cartridge, host.Get<IAppModeSwitcher>().Mode);
        Assert.Null(await apps.OpenAsync(added.Id, "", CancellationToken.None));
        Assert.NotNull(await apps.OpenAsync("local_unknown", "", CancellationToken.None));

        for (var i = 0; i < 50 && !File.Exists(Path.Combine(host.Root, "ran")); i++) await Task.Delay(100);
        Assert.True(File.Exists(Path.Combine(host.Root, "ran")));
    }
}
