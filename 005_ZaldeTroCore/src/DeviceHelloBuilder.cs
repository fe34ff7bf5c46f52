/*
 * Assembles the hello the connection sends after connecting, and again when the app list changes.
 * It draws on the stored device id, the machine name, the MAC address, the displays and the apps.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core
{
    /// The description of this machine the server stores as its own.
    public sealed class DeviceHelloBuilder
    {
        private DeviceIdentity _identity;
        private IDevicePlatform _platform;
        private LocalAppStore _apps;

        public const string CartridgeName = "Cartridge";

        public DeviceHelloBuilder(DeviceIdentity identity, IDevicePlatform platform, LocalAppStore apps)
        {
            _identity = identity;
            _platform = platform;
            _apps = apps;
        }

        /// Raised when the apps this machine reports have changed.
        public event Action? Changed
        {
            // Subscriptions go straight to the app store, so handlers attach there and nothing is
            // kept here.
            add => _apps.Changed += value;
            remove => _apps.Changed -= value;
        }

        public async Task<DeviceHello> BuildAsync(CancellationToken ct)
        {
            // Each display label joins its name with its size in brackets.
            var displays = _platform.Displays().Select(d => new DeviceDisplay(d.Id, $"{d.Name} ({d.Size})")).ToList();
            return new DeviceHello(await _identity.GetIdAsync(ct), _identity.Name, _platform.MacAddress(), displays, await _apps.DeviceAppsAsync(ct));
        }
    }
}
