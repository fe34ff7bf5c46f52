/*
 * Registers the device agent and everything it depends on as singletons, so each part, such as the
 * connection, power events and state source, is one instance shared across the app.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ZaldeTro.Core
{
    /// The connection this machine keeps to its server.
    public static class DeviceServices
    {
        /// <summary>
        /// Timings are registered as the ready-made Default instance rather than built by the
        /// container.
        /// </summary>
        public static IServiceCollection AddDeviceServices(this IServiceCollection services) => services
            .AddSingleton(DeviceTimings.Default)
            .AddSingleton<IDeviceSocketFactory, ClientDeviceSocketFactory>()
            .AddSingleton<DeviceAccounts>()
            .AddSingleton<DeviceIdentity>()
            .AddSingleton<LocalAppStore>()
            .AddSingleton<DeviceStateSource>()
            .AddSingleton<DeviceHelloBuilder>()
            .AddSingleton<DevicePower>()
            .AddSingleton<DeviceCommandHandler>()
            .AddSingleton<DeviceConnection>()
            .AddSingleton<DeviceAgent>()
            .AddSingleton<ButtonService>();
    }
}
