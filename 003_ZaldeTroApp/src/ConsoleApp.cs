/*
 * Avalonia application that builds the service container on desktop lifetimes. It wires the shell
 * window, the tray icon and arguments forwarded from later launches, then starts the shell, device
 * host and background watchers. Shutdown is explicit. Both a window Closed event and the tray Exit
 * route through ExitAsync, which tears everything down and only then ends the lifetime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using ZaldeTro.App.Shell;
using ZaldeTro.Core;
using ZaldeTro.Kit.Device;
using Microsoft.Extensions.DependencyInjection;

namespace ZaldeTro.App;

public sealed class ConsoleApp : Application
{
    private readonly SingleInstance? _instance;
    private readonly AppChannel _channel;
    private readonly CancellationTokenSource _listening = new();
    private TrayIcon? _tray;
    private DeviceHost? _device;
    private WindowsPowerEvents? _power;
    private bool _exiting;

    public ConsoleApp(SingleInstance? instance, AppChannel channel)
    {
        _instance = instance;
        _channel = channel;
    }

    public ConsoleApp() : this(null, AppChannel.Prod) { }

    public override void Initialize()
        => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var services = AppComposition.Build(_channel);

            // Closes hide to the tray, so exit has to be explicit and shutdown
            // is driven manually rather than by the last-window rule.
            desktop.ShutdownMode = ShutdownMode.OnExplicitShutdown;

            var window = services.GetRequiredService<ShellWindow>();
            var shell = services.GetRequiredService<AppShell>();
            var mode = services.GetRequiredService<IAppModeSwitcher>();
            _device = services.GetRequiredService<DeviceHost>();

            // WindowPresenter cancels some user closes, such as in cartridge mode or when running
            // in the background, so Closed only fires for a close that actually went through.
            window.Closed += async (_, _) => await ExitAsync(desktop, shell, mode);

            _tray = services.GetRequiredService<AppTray>().Create(_channel.DisplayName,
                async void () => await ExitAsync(desktop, shell, mode));
            TrayIcon.SetIcons(this, [_tray]);

            // Forwarded arguments are marshalled onto the UI thread before AppShell handles them.
            // The token lets ExitAsync stop the listener.
            _instance?.ListenAsync(
                args => Dispatcher.UIThread.InvokeAsync(() => shell.HandleAsync(args)),
                _listening.Token);

            // This is posted to the dispatcher because AppShell's services touch visual elements.
            // The shell starts first (settings applied, window shown unless launched in the
            // background), then the device host, and then the power, save-sync and device-name
            // watchers.
            Dispatcher.UIThread.Post(async () =>
            {
                await shell.StartAsync(desktop.Args ?? []);
                if (_device is not null) await _device.StartAsync(CancellationToken.None);
                _power = services.GetRequiredService<WindowsPowerEvents>();
                _power.Start();
                services.GetRequiredService<SaveSyncOnConnect>().Start();
                services.GetRequiredService<DeviceNameRefresh>().Start();
            });
        }

        base.OnFrameworkInitializationCompleted();
    }

    private async Task ExitAsync(IClassicDesktopStyleApplicationLifetime desktop, AppShell shell, IAppModeSwitcher mode)
    {
        // Both the window Closed handler and the tray Exit can call this, and the flag makes the
        // teardown run once.
        if (_exiting) return;
        _exiting = true;

        // Listening stops and the tray hides before the awaited teardown: leave cartridge, dispose
        // power events, stop the device, then stop the shell, which releases PC settings. Shutdown
        // comes last so every step finishes first.
        _listening.Cancel();
        if (_tray is not null) _tray.IsVisible = false;
        await mode.LeaveCartridgeAsync();
        _power?.Dispose();
        if (_device is not null) await _device.StopAsync();
        await shell.StopAsync();

        desktop.Shutdown();
    }
}
