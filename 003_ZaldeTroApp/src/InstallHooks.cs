using System.Runtime.Versioning;
using ZaldeTro.Core;
using Velopack;

namespace ZaldeTro.App;

// Install and uninstall hooks: turn controller navigation on at first run and
// restore it before the app is removed.
[SupportedOSPlatform("windows")]
public static class InstallHooks
{
    public static VelopackApp Build(AppChannel channel)
    {
        var installer = new NativeNavigationInstaller(
            ControllerNavigationSettings.Create(),
            new NativeNavigationRecordStore(AppDataPaths.For(channel), new AtomicJsonStore()),
            new ShellElevatedLauncher());

        return VelopackApp.Build()
            .SetAutoApplyOnStartup(false)
            .OnFirstRun(_ => Wait(installer.EnableAsync))
            .OnBeforeUninstallFastCallback(_ => Wait(installer.RestoreAsync));
    }

    private static void Wait(Func<CancellationToken, Task<NavigationSetupResult>> step)
        => Task.Run(() => step(CancellationToken.None)).GetAwaiter().GetResult();
}
