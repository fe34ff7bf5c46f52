using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

// The devices the Buttons view offers: this PC first, with what it knows
// of itself, then the others the server reported, in the server's order.
public sealed class ButtonCatalogLoader(ButtonService service, LocalAppStore apps, DeviceIdentity identity, IDevicePlatform platform)
{
    public async Task<IReadOnlyList<DeviceInfo>> LoadAsync(Account admin, CancellationToken ct)
    {
        var known = (await service.DevicesAsync(admin, ct)).Value ?? [];

        var id = await identity.GetIdAsync(ct);
        var thisPc = await ThisPcAsync(id, known.FirstOrDefault(d => d.Id == id), ct);

        return [thisPc, .. known.Where(d => d.Id != id)];
    }

    // This computer as the server described it last, or a fresh record when
    // it has not reported yet — with its apps as the local store has them
    // and its displays as Windows sees them now; when none are seen, the
    // reported displays stay.
    private async Task<DeviceInfo> ThisPcAsync(string id, DeviceInfo? reported, CancellationToken ct)
    {
        var deviceApps = await apps.DeviceAppsAsync(ct);
        List<DeviceDisplay> displays = [.. platform.Displays().Select(d => new DeviceDisplay(d.Id, d.Name))];
        return (reported ?? new DeviceInfo(
                id, identity.Name, platform.MacAddress(), false, null, [], [],
                new DeviceState(false, null, null))) with
        {
            Apps = deviceApps,
            Displays = displays.Count > 0 ? displays : reported?.Displays ?? [],
        };
    }
}
