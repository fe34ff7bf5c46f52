using Microsoft.Extensions.DependencyInjection.Extensions;
using ZaldeTro.Core;
using ZaldeTro.WindowsStandIns;

// Beside AddCoreServices and the other registrations, as extension methods on IServiceCollection usually are.
namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Off Windows, puts stand-ins where the app reaches for what only Windows has: data protection, the
/// registry, power, the display topology, the foreground window and input injection. Call it after the
/// Windows registrations: each replaces every registration of its service. On Windows it changes nothing.
/// </summary>
public static class WindowsStandInServices
{
    public static IServiceCollection AddWindowsStandIns(this IServiceCollection services)
    {
        if (OperatingSystem.IsWindows()) return services;

        // Not verified: a user data folder not made yet (a fresh ~/.config) is made with the first file.
        var folder = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ZaldeTro-standins");
        var registry = new StandInRegistry(Path.Combine(folder, "registry.json"));

        services.RemoveAll<ITokenProtector>();
        services.AddSingleton<ITokenProtector>(new StandInTokenProtector(Path.Combine(folder, "token.key")));

        services.RemoveAll<IRunKey>();
        services.AddSingleton<IRunKey>(new StandInRunKey(registry));
        services.RemoveAll<IGameBarSetting>();
        services.AddSingleton<IGameBarSetting>(new StandInGameBarSetting(registry));
        services.RemoveAll<IControllerNavigationSetting>();
        services.AddSingleton<IControllerNavigationSetting>(new StandInControllerNavigationSetting(registry));

        services.RemoveAll<IPowerActions>();
        services.AddSingleton<IPowerActions, StandInPowerActions>();
        services.RemoveAll<IDisplayLayout>();
        services.AddSingleton<IDisplayLayout, StandInDisplayLayout>();
        services.RemoveAll<IForegroundApp>();
        services.AddSingleton<IForegroundApp, StandInForegroundApp>();
        services.RemoveAll<IDesktopInput>();
        services.AddSingleton<IDesktopInput, StandInDesktopInput>();
        return services;
    }
}
