/*
 * Immutable records describing a device, its displays and apps, its state, and the commands and
 * results exchanged with it. DeviceMessage carries these as optional, null-defaulted payload
 * fields beside a Type string. DeviceInfo joins hello data with online status, last-seen time and
 * state.
 */
namespace ZaldeTro.Contracts;

public record DeviceDisplay(string Id, string Name);

public record DeviceApp(string Id, string Name);

public record DeviceHello(
    string DeviceId,
    string Name,
    string MacAddress,
    List<DeviceDisplay> Displays,
    List<DeviceApp> Apps);

/// <summary>
/// The defaults describe an idle device: cartridge closed and no current game.
/// </summary>
public record DeviceState(
    bool CartridgeOpen = false,
    string? CurrentGameId = null,
    string? CurrentGameTitle = null);

public record DeviceCommand(
    string CommandId,
    string Kind,
    string? AppId = null,
    string? DisplayId = null,
    string? Path = null)
{
    /// <summary>
    /// Fills CommandId with a fresh Guid in "N" format (32 hex digits, no hyphens), so callers
    /// never supply one; the other arguments pass through unchanged.
    /// </summary>
    public static DeviceCommand Of(string kind, string? appId = null, string? displayId = null, string? path = null)
        => new(Guid.NewGuid().ToString("N"), kind, appId, displayId, path);
}

public record DeviceResult(
    string CommandId,
    bool Ok,
    string? Error = null,
    DeviceApp? App = null);

public record AddDeviceAppRequest(string? Path);

public record DeviceMessage(
    string Type,
    DeviceHello? Hello = null,
    DeviceState? State = null,
    DeviceCommand? Command = null,
    DeviceResult? Result = null);

/// <summary>The hub's record of a device: what it said in its hello, whether it is connected, and its state.</summary>
public record DeviceInfo(
    string Id,
    string Name,
    string MacAddress,
    bool Online,
    DateTimeOffset? LastSeen,
    List<DeviceDisplay> Displays,
    List<DeviceApp> Apps,
    DeviceState State);
