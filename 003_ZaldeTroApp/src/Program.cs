using Avalonia;
using Avalonia.Markup.Xaml;
using ZaldeTro.Core;
using Velopack;

namespace ZaldeTro.App;

public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Elevated relaunch mode bypasses single-instance and updates entirely.
        if (ElevatedNavigationRunner.RunIfRequested(args) is { } code)
        {
            Environment.ExitCode = code;
            return;
        }

        var channel = AppChannel.FromAssembly(typeof(Program).Assembly);

        // Velopack's native first-run/uninstall/update hooks have to be wired
        // before anything else in the process. They exit the process when the
        // running assembly belongs to one of those lifecycle events.
        if (channel.UpdatesEnabled && OperatingSystem.IsWindows())
            InstallHooks.Build(channel).Run();

        var instance = new SingleInstance(SingleInstance.NameFor(AppInfo.Id, channel));
        if (!instance.TryClaim())
        {
            // Another instance is running: hand the arguments over to it.
            instance.Forward(args);
            return;
        }

        var updater = new AppUpdater(channel);
        updater.ApplyPending(args);
        updater.CheckInBackground();

        try
        {
            AppBuilder.Configure(() => new ConsoleApp(instance, channel))
                .UsePlatformDetect()
                .StartWithClassicDesktopLifetime(args);
        }
        catch (Exception ex)
        {
            StartupLog.Write(channel, ex);
            throw;
        }
    }
}
