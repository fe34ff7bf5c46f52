/*
 * Builds the app's dependency-injection container. It registers the channel, then the core, kit,
 * cartridge and shell services, and returns the built provider. The one-argument overload derives
 * the data paths from the channel.
 */
using ZaldeTro.App.Shell;
using ZaldeTro.Cartridge;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Ui;
using Microsoft.Extensions.DependencyInjection;

namespace ZaldeTro.App;

public static class AppComposition
{
    public static ServiceProvider Build(AppChannel channel)
        => Build(channel, AppDataPaths.For(channel));

    public static ServiceProvider Build(AppChannel channel, AppDataPaths paths)
    {
        var services = new ServiceCollection();
        services.AddSingleton(channel);
        services.AddCoreServices(paths);
        services.AddKit();
        services.AddCartridge();
        services.AddShell();
        return services.BuildServiceProvider();
    }

    private static void AddShell(this IServiceCollection services)
    {
        services.AddSingleton<ShellWindow>();
        services.AddSingleton<ModeIcons>();
        // The Lazy wrappers defer building KitView and CartridgeView until WindowContent first
        // reads Value.
        services.AddSingleton<Lazy<KitView>>(sp => new Lazy<KitView>(() => sp.GetRequiredService<KitView>()));
        services.AddSingleton<Lazy<CartridgeView>>(sp => new Lazy<CartridgeView>(() => sp.GetRequiredService<CartridgeView>()));
        services.AddSingleton<WindowContent>();
        services.AddSingleton<MainWindowHost>();
        // Forwarding to the concrete registration makes the interface and MainWindowHost resolve
        // to one shared instance.
        services.AddSingleton<IMainWindowHost>(sp => sp.GetRequiredService<MainWindowHost>());
        services.AddSingleton<WindowPresenter>();
        services.AddSingleton<AppTray>();
        services.AddSingleton<LaunchRequests>();
        services.AddSingleton<AppShell>();
    }
}
