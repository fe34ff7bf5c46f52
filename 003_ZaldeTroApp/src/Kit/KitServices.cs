/*
 * Registers every Kit class, platform implementation, Cartridge, display, TV, settings and
 * controller service as a singleton, so each resolves to one shared instance for the container's
 * life. Registration order matters where one contract has several implementations: KitPage and
 * IControllerFeature are resolved as sequences in the order written here. The method returns the
 * collection from AddWindowsStandIns, so the call can be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.Core;
using ZaldeTro.Kit.Device;
using ZaldeTro.Kit.Shell;

namespace ZaldeTro.Kit;

/// <summary>Registers the Kit and what the app resolves that Core leaves to its host.</summary>
public static class KitServices
{
    public static IServiceCollection AddKit(this IServiceCollection services)
    {
        // The Kit's own classes.
        services.AddSingleton<KitViewModel>();
        // Defers resolving KitViewModel until Value is first read; because the factory asks the
        // container, Value is the same singleton registered above, not a second view model.
        services.AddSingleton(sp => new Lazy<KitViewModel>(sp.GetRequiredService<KitViewModel>));
        services.AddSingleton<KitView>();
        services.AddSingleton<IKitSignIn, KitSignIn>();
        services.AddSingleton<KitWindowRequests>();
        // Forwards the interface to the KitWindowRequests singleton, so both types resolve to one
        // object; registering KitWindowRequests directly against the interface would create a
        // second instance.
        services.AddSingleton<IKitWindowOpener>(sp => sp.GetRequiredService<KitWindowRequests>());
        services.AddSingleton<ControllerTicker>();
        services.AddSingleton<DeviceHost>();
        services.AddSingleton<WindowsPowerEvents>();
        // Each page is registered against KitPage, so IEnumerable<KitPage> yields them in this
        // order, which KitViewModel keeps as the order of its page column.
        services.AddSingleton<KitPage, SignInViewModel>();
        services.AddSingleton<KitPage, AccountsViewModel>();
        services.AddSingleton<KitPage, AdminViewModel>();
        services.AddSingleton<KitPage, SettingsViewModel>();
        services.AddSingleton<KitPage, GamesViewModel>();
        services.AddSingleton<KitPage, ButtonsViewModel>();
        services.AddSingleton<KitFilePicker>();

        // The platform seams.
        services.AddSingleton<IDevicePlatform, WindowsDevicePlatform>();
        services.AddSingleton<IAppController, KitAppController>();
        services.AddSingleton<IDisplayLayout, DisplayLayout>();
        services.AddSingleton<IForegroundApp, ForegroundApp>();
        services.AddSingleton<IDesktopInput, SendInputDesktop>();
        services.AddSingleton<IDesktopKeyboard, DesktopKeyboard>();

        // Cartridge mode.
        services.AddSingleton<IAppModeSwitcher, AppModeSwitcher>();
        services.AddSingleton<CartridgeSession>();
        services.AddSingleton<CartridgeLifecycle>();
        services.AddSingleton<CartridgeLayout>();

        // Displays and the television.
        services.AddSingleton<DisplayCatalog>();
        services.AddSingleton<TelevisionSwitch>();
        services.AddSingleton<TelevisionApi>();
        services.AddSingleton<TelevisionChoiceSource>();

        // PC settings.
        services.AddSingleton<PcSettingsApplier>();
        services.AddSingleton<AutostartService>();
        services.AddSingleton<IRunKey, RegistryRunKey>();
        services.AddSingleton<GameBarShortcut>();
        services.AddSingleton<IGameBarSetting, RegistryGameBarSetting>();

        // The controller.
        services.AddSingleton<ControllerFeatures>();
        // Several features share one interface; a consumer asking for
        // IEnumerable<IControllerFeature> receives both, in this order.
        services.AddSingleton<IControllerFeature, GuideButton>();
        services.AddSingleton<IControllerFeature, DesktopController>();
        services.AddSingleton<DesktopControlGate>();
        services.AddSingleton<DesktopControllerMapper>();
        services.AddSingleton<NativeNavigationSurfaces>();
        services.AddSingleton<WindowsControllerNavigation>();
        // The factory runs once, on first resolution, and its result is then shared.
        services.AddSingleton(_ => ControllerNavigationSettings.Create());

        // Others.
        services.AddSingleton<SaveSyncOnConnect>();
        services.AddSingleton<ServerConfigStore>();
        services.AddSingleton<ButtonCatalogLoader>();
        services.AddSingleton<StepFileService>();

        // Off Windows, the stand-ins for what only Windows has.
        return services.AddWindowsStandIns();
    }
}
