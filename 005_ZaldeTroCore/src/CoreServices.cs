/*
 * Registers the core services in the dependency injection container as singletons, chaining each
 * call so the method hands back the same collection it was given. The private helpers
 * AddPlayServices and AddControllerServices are chained on the same way. CoverCache, declared here
 * too, turns a game id into a file path and reports that path only when the file exists.
 */
using System.IO;
using Microsoft.Extensions.DependencyInjection;

namespace ZaldeTro.Core;

public static class CoreServices
{
    public static IServiceCollection AddCoreServices(this IServiceCollection services, AppDataPaths paths)
    {
        // WindowsPowerActions is registered as itself, and IPowerActions resolves through it, so
        // both requests share one instance instead of creating two.
        return services
            .AddSingleton(paths)
            .AddSingleton<AtomicJsonStore>()
            .AddSingleton<ProfileStore>()
            .AddSingleton<SettingsStore>()
            .AddSingleton<PlayHistoryStore>()
            .AddSingleton<CoverCache>()
            .AddSingleton<GameLibrary>()
            .AddAccountServices()
            .AddSingleton<IGameLaunchHook, DeviceStateHook>()
            .AddDeviceServices()
            .AddSingleton<GameOverrideStore>()
            .AddSaveServices()
            .AddSingleton<GameLauncher>()
            .AddSingleton<GamePlayer>()
            .AddSingleton<IGameWindows, WindowsGameWindows>()
            .AddSingleton<IClock, SystemClock>()
            .AddSingleton<IProcessRunner, ProcessRunner>()
            .AddSingleton<WindowsPowerActions>()
            .AddSingleton<IPowerActions>(sp => sp.GetRequiredService<WindowsPowerActions>())
            .AddPlayServices()
            .AddControllerServices();
    }

    private static IServiceCollection AddPlayServices(this IServiceCollection services)
    {
        return services
            .AddSingleton<PlayerRoster>()
            .AddSingleton<GameStats>()
            .AddSingleton<SaveOwners>()
            .AddSingleton<SavesActions>()
            .AddSingleton<CopyActions>()
            .AddSingleton<GamePageData>()
            .AddSingleton<GameCloser>()
            .AddSingleton<PowerFlow>();
    }

    private static IServiceCollection AddControllerServices(this IServiceCollection services)
    {
        // A factory builds ControllerReader so that it receives the same singleton SdlPadSource
        // and XInputPadSource instances, passed SDL first and XInput second.
        return services
            .AddSingleton<HidControllerKindSource>()
            .AddSingleton<SdlPadSource>()
            .AddSingleton<XInputPadSource>()
            .AddSingleton<IControllerReader>(sp => new ControllerReader(
                sp.GetRequiredService<SdlPadSource>(), sp.GetRequiredService<XInputPadSource>()));
    }
}

/// <summary>
/// Game art, one file per game at {CoversFolder}\{gameId}.cover.
/// </summary>
public sealed class CoverCache(AppDataPaths paths)
{
    /// <summary>
    /// Builds the path whether or not the file exists and does not check gameId, so Find is the
    /// place where existence is tested.
    /// </summary>
    public string PathFor(string gameId) => Path.Combine(paths.CoversFolder, gameId + ".cover");

    public string Find(string gameId)
    {
        string art = PathFor(gameId);
        // A missing file gives null, not an empty string, so callers must check for null before
        // using the path.
        return File.Exists(art) ? art : null;
    }
}
