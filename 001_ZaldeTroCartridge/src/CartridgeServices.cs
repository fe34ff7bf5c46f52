/*
 * Builds the app's dependency-injection setup by adding its navigation, input, keyboard,
 * quick-menu, pad, window, catalog, profile and game-session services, nearly all as singletons.
 * Two of them are added only if the host has not registered them already.
 */
using ZaldeTro.Cartridge.Controls;
using ZaldeTro.Cartridge.Input;
using ZaldeTro.Cartridge.Keyboard;
using ZaldeTro.Cartridge.Menu;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using ZaldeTro.Ui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace ZaldeTro.Cartridge;

/// <summary>Registers the app: the navigation stack, key state, the quick menu, pads, and translators.</summary>
public static class CartridgeServices
{
    public static IServiceCollection AddCartridge(this IServiceCollection services)
    {
        services.AddSingleton<Navigator>();
        services.AddSingleton<InputRouter>();
        services.AddSingleton<StickScroller>();
        services.AddSingleton<KeyboardSession>();
        services.AddSingleton<WindowBehaviors>();
        services.AddSingleton<QuickMenuViewModel>();
        services.AddSingleton<QuickMenuFocus>();
        services.AddSingleton<PadTurns>();
        services.AddSingleton<PadConnections>();
        services.AddSingleton<PadTranslators>();
        services.AddSingleton<PadDispatcher>();
        services.AddSingleton<TurnScreens>();
        services.AddSingleton<PickNavigation>();
        services.AddSingleton<GamepadPoller>();
        services.AddSingleton<ControllerKinds>();

        // `WindowHandle` is bound by the host if it bound one already (a test, say), otherwise here.
        services.TryAddSingleton<WindowHandle>();
        // Reading Value resolves IAppModeSwitcher only at that moment, and only once; it is not
        // registered here, so GetRequiredService throws if nothing else registers it.
        services.AddSingleton<Lazy<IAppModeSwitcher>>(sp => new Lazy<IAppModeSwitcher>(() =>
            sp.GetRequiredService<IAppModeSwitcher>()));
        services.AddSingleton<IWindowController, WindowController>();
        // TryAdd leaves any CoverLoader the host registered earlier in place.
        services.TryAddSingleton<CoverLoader>();
        services.AddSingleton<GameCatalog>();
        services.AddSingleton<ProfileSwitcher>();
        services.AddSingleton<ProfileEntry>();
        services.AddSingleton<PinFlow>();
        services.AddSingleton<KitOpener>();

        // `GameSessionRunner` is bound to `IOwnGameSession` too, as the same instance.
        services.AddSingleton<IOwnGameSession>(sp => sp.GetRequiredService<GameSessionRunner>());
        // Each call builds a new screen, taking matching constructor arguments from the array and
        // the rest from the container; a type that is not a ScreenViewModel fails the cast.
        services.AddSingleton<ScreenFactory>(sp => new ScreenFactory((type, arguments) =>
            (ScreenViewModel)ActivatorUtilities.CreateInstance(sp, type, arguments)));
        services.AddSingleton<GameSessionRunner>();
        services.AddSingleton<MainViewModel>();
        services.AddSingleton<CartridgeView>();
        return services;
    }
}
