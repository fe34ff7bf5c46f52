/*
 * Adds a picked file either to this PC's local store or, through ButtonService, to another device.
 * The outcome is a ChosenFile whose third value is an error message, null on success, and
 * IsThisPcAsync picks the route.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Chooses where a picked file is added: this PC's library, or a device's library.</summary>
public sealed class StepFileService
{
    private readonly LocalAppStore _apps;
    private readonly ButtonService _service;
    private readonly DeviceIdentity _identity;

    public StepFileService(LocalAppStore apps, ButtonService service, DeviceIdentity identity)
    {
        _apps = apps;
        _service = service;
        _identity = identity;
    }

    /// <summary>True when the picked target is this PC; false when it targets another device.</summary>
    public async Task<bool> IsThisPcAsync(string? deviceId, CancellationToken ct)
    {
        // A null id never counts as this PC and skips the identity lookup.
        return deviceId is not null && deviceId == await _identity.GetIdAsync(ct);
    }

    public async Task<ChosenFile> AddAsync(Account admin, string? deviceId, string path, CancellationToken ct)
    {
        if (await IsThisPcAsync(deviceId, ct))
        {
            AddFileResult result = await _apps.AddFileAsync(path, ct);
            // On success the stored app's ExecutablePath replaces the picked path. On failure the
            // error goes through AppFileErrors.Message, with a fixed fallback text.
            return result.App is { } app
                ? new ChosenFile(new DeviceApp(app.Id, app.Name), app.ExecutablePath, null)
                : new ChosenFile(null, path, AppFileErrors.Message(result.Error, "The file could not be added."));
        }
        ApiResult<DeviceApp?> added = await _service.AddDeviceAppAsync(admin, deviceId!, path, ct);
        // When the service gives no error text, a fixed message is used instead.
        return added.Value is { } deviceApp
            ? new ChosenFile(deviceApp, path, null)
            : new ChosenFile(null, path, added.Error ?? "The PC could not add the file.");
    }
}
