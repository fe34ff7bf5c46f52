using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

// The Buttons view's pieces: the catalog of devices, apps and displays its
// steps name, the service that reaches the button routes, and the checks
// made before a button is saved.

// What the Buttons view knows of the devices right now: each with its apps
// and displays, which the editor offers and the steps are matched to.
public sealed class ButtonCatalog
{
    private IReadOnlyList<DeviceInfo> _devices = [];

    public void ReplaceInputs(IReadOnlyList<string> inputs) => TvInputs = inputs;

    public IReadOnlyList<string> DeviceNames => [.. _devices.Select(d => d.Name)];

    public void Replace(IReadOnlyList<DeviceInfo> devices) => _devices = devices;

    // The app's inventory after the Buttons view added it on a device.
    public void AddApp(string deviceId, DeviceApp app) =>
        _devices = [.. _devices.Select(d =>
            d.Id == deviceId && d.Apps.All(a => a.Id != app.Id)
                ? d with { Apps = [.. d.Apps, app] }
                : d)];

    public string? DefaultDevice => DeviceNames.FirstOrDefault();

    public string DeviceName(string id) => NameFor(_devices.Select(d => (d.Id, d.Name)), id);
    public string? DeviceId(string name) => IdFor(_devices.Select(d => (d.Id, d.Name)), name);

    public IReadOnlyList<string> AppNames(string device) => [.. Find(device)?.Apps.Select(a => a.Name) ?? []];
    public IReadOnlyList<string> DisplayNames(string device) => [.. Find(device)?.Displays.Select(d => d.Name) ?? []];

    public string AppName(string deviceId, string id)
    {
        var device = Find(DeviceName(deviceId));
        return NameFor(device?.Apps.Select(a => (a.Id, a.Name)), id);
    }

    public string? AppId(string device, string name)
    {
        var dev = Find(device);
        return IdFor(dev?.Apps.Select(a => (a.Id, a.Name)), name);
    }

    public string DisplayName(string deviceId, string id)
    {
        var device = Find(DeviceName(deviceId));
        return NameFor(device?.Displays.Select(d => (d.Id, d.Name)), id);
    }

    public string? DisplayId(string device, string name)
    {
        var dev = Find(device);
        return IdFor(dev?.Displays.Select(d => (d.Id, d.Name)), name);
    }

    // The inputs the account's television has connected. Empty until they
    // are set.
    public IReadOnlyList<string> TvInputs { get; private set; } = [];

    // The name a list should show for a stored id; an id it does not know
    // shows as itself, so a step naming something that has gone shows that
    // rather than blank.
    private static string NameFor(IEnumerable<(string Id, string Name)>? entries, string id) =>
        entries?.FirstOrDefault(e => e.Id == id).Name is { } name ? name : id ?? string.Empty;

    // And back again: the id a chosen name stands for, or the name itself
    // when it is unknown.
    private static string? IdFor(IEnumerable<(string Id, string Name)>? entries, string name) =>
        entries?.FirstOrDefault(e => e.Name == name).Id ?? name;

    private DeviceInfo? Find(string name) => _devices.FirstOrDefault(d => d.Name == name);
}

public static class ButtonIds
{
    private const int MaxLength = 40;

    // A fresh id for a new button from its title, with a numbered suffix
    // while the id is already taken.
    public static string Make(string title, IReadOnlySet<string> taken)
    {
        var slug = Slugify(title);
        var id = slug;
        for (var n = 2; taken.Contains(id); n++)
            id = $"{slug[..Math.Min(slug.Length, MaxLength - 3)]}_{n}";
        return id;
    }

    // Plain-ASCII, then only letters and digits, joined with underscores
    // and cut to fit.
    private static string Slugify(string title)
    {
        var plain = Slug.Plain(title).Select(c => char.IsAsciiLetterOrDigit(c) ? c : '_').ToArray();
        var words = string.Join('_', new string(plain).Split('_', StringSplitOptions.RemoveEmptyEntries));
        return words.Length == 0 ? "button" : words[..Math.Min(words.Length, MaxLength)].TrimEnd('_');
    }
}

public sealed class ButtonService(AccountApi api)
{
    public Task<ApiResult<ButtonLayout>> GetLayoutAsync(Account admin, CancellationToken ct) =>
        api.GetAsync<ButtonLayout>(admin, "/api/admin/buttons", ct);

    public Task<ApiResult<ButtonLayout>> SaveLayoutAsync(Account admin, ButtonLayoutUpdate update, CancellationToken ct) =>
        api.PutAsync<ButtonLayout>(admin, "/api/admin/buttons", update, ct);

    public Task<ApiResult<PressResponse>> PressAsync(Account account, string buttonId, CancellationToken ct) =>
        api.PostAsync<PressResponse>(account, HubProtocol.ButtonPressRoute(buttonId), null, ct);

    public Task<ApiResult<OperationInfo>> OperationAsync(Account account, string operationId, CancellationToken ct) =>
        api.GetAsync<OperationInfo>(account, HubProtocol.OperationRoute(operationId), ct);

    // Adds an app to a device by its path; the device may take a while to
    // answer, so the slow post is used.
    public Task<ApiResult<DeviceApp>> AddDeviceAppAsync(Account admin, string deviceId, string path, CancellationToken ct) =>
        api.PostSlowAsync<DeviceApp>(admin, HubProtocol.AdminDeviceAppsRoute(deviceId), new AddDeviceAppRequest(path), ct);

    // What the account's television has plugged in, so the step menu can
    // list the inputs.
    public Task<ApiResult<TelevisionInputs>> TvInputsAsync(Account account, CancellationToken ct) =>
        api.GetAsync<TelevisionInputs>(account, "/api/television/inputs", ct);

    // The devices the server knows for the account.
    public Task<ApiResult<List<DeviceInfo>>> DevicesAsync(Account account, CancellationToken ct) =>
        api.GetAsync<List<DeviceInfo>>(account, "/api/devices", ct);
}

// The checks made before a button is saved: the step list's size and order
// defer to the contract, and every step must name what it is about.
public static class ButtonStepRules
{
    // Why these steps cannot be saved, or null when they can.
    public static string? Check(IReadOnlyList<ButtonStep> steps)
    {
        if (ButtonStepOrder.Size(steps) is { } size)
            return size;
        foreach (var step in steps)
            if (MissingPart(step) is { } part)
                return "Every step needs a " + part + ".";
        return ButtonStepOrder.Order(steps);
    }

    // What a step still needs before it can be saved, read off its kind.
    private static string? MissingPart(ButtonStep step) => step.Kind switch
    {
        "pcWake" or "pcSleep" => Need(step.DeviceId, "PC"),
        "openApp" => Need(step.DeviceId, "PC") ?? Need(step.AppId, "app") ?? Need(step.DisplayId, "display"),
        "closeApp" => Need(step.DeviceId, "PC") ?? Need(step.AppId, "app"),
        _ => null,
    };

    private static string? Need(string? value, string what) => string.IsNullOrWhiteSpace(value) ? what : null;
}
