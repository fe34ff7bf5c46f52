/*
 * Checks the shell's mode switching on the headless Avalonia platform. Each test builds the whole
 * app through AppHost, drives it with LaunchRequests, IAppModeSwitcher or IAppController, and then
 * reads the outcome from the mode, the window's content, the window's visibility and the device
 * state.
 */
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
        // Once the Cartridge is open, a further --background launch request is answered false.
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

        // Opening the Kit first leaves the window showing, so leaving the Cartridge afterwards
        // goes back to the Kit instead of hiding to the tray.
        await mode.OpenKitAsync();
        await mode.EnterCartridgeAsync();
        await mode.LeaveCartridgeAsync();
        Assert.True(window.IsVisible);
        Assert.Equal(AppMode.Kit, host.Get<WindowContent>().Current);
    }

    [AvaloniaFact]
    public async Task The_app_controller_opens_the_Cartridge_and_refuses_an_unknown_app()
    {
        using var host = new AppHost();
        var apps = host.Get<IAppController>();

        Assert.Null(await apps.OpenAsync(DeviceProtocol.CartridgeAppId, "", CancellationToken.None));
        Assert.Equal(AppMode.Cartridge, host.Get<IAppModeSwitcher>().Mode);
        // OpenAsync answers null when it opens the app and something non-null when it refuses, as
        // here for an id no app answers to.
        Assert.NotNull(await apps.OpenAsync("local_unknown", "", CancellationToken.None));
    }
}
