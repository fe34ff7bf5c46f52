// Stand-in for the hub server's device side (shared/HUB.md §1.2 rows 28-37 and 55, §1.5), not the real one: the
// WebSocket each PC holds open, the devices list, the button layout and the operations a pressed button runs, and a
// television that exists only as the stand-in's own on/off state (no real TV or Home Assistant is driven).
using System.Collections.Concurrent;
using System.Net.WebSockets;
using ZaldeTro.Contracts;

namespace ZaldeTro.Hub;

/// <summary>The PCs that said hello over the device socket, and the commands sent to the connected ones.</summary>
public sealed class DeviceHub(ILogger<DeviceHub> log)
{
    private const int MaxMessage = 4 << 20;

    private sealed class Device(DeviceHello hello)
    {
        public DeviceHello Hello { get; set; } = hello;
        public DeviceState State { get; set; } = new();
        public DateTimeOffset LastSeen { get; set; } = DateTimeOffset.UtcNow;
        public Link? Link { get; set; }

        public DeviceInfo Info() => new(Hello.DeviceId, Hello.Name, Hello.MacAddress ?? "", Link is not null, LastSeen,
            Hello.Displays ?? [], Hello.Apps ?? [], State);
    }

    /// <summary>One open socket: sends one message at a time and matches results to the commands waiting on them.</summary>
    private sealed class Link(WebSocket socket)
    {
        private readonly SemaphoreSlim sending = new(1, 1);
        private readonly ConcurrentDictionary<string, TaskCompletionSource<DeviceResult>> waiting = new();

        public async Task SendAsync(DeviceMessage message, CancellationToken ct)
        {
            await sending.WaitAsync(ct);
            try { await WebSocketText.SendAsync(socket, DeviceJson.Write(message), ct); }
            finally { sending.Release(); }
        }

        public Task<DeviceResult> Expect(string commandId) =>
            waiting.GetOrAdd(commandId, _ => new(TaskCreationOptions.RunContinuationsAsynchronously)).Task;

        public bool Answer(DeviceResult result) => waiting.TryRemove(result.CommandId, out var answer) && answer.TrySetResult(result);

        public void Forget(string commandId) => waiting.TryRemove(commandId, out _);

        public void Drop(string name)
        {
            foreach (var id in waiting.Keys)
                if (waiting.TryRemove(id, out var answer))
                    answer.TrySetException(new HubError(409, $"{name} disconnected before it answered.", "device_offline"));
        }
    }

    private readonly Lock gate = new();
    private readonly Dictionary<string, Device> devices = [];

    /// <summary>Serves one device socket until it closes: stores hello and state, answers ping, takes results.</summary>
    public async Task RunAsync(WebSocket socket, Caller caller, CancellationToken ct)
    {
        var link = new Link(socket);
        string? deviceId = null;
        log.LogInformation("device socket opened by {User}", caller.User.Email);
        try
        {
            while (await WebSocketText.ReceiveAsync(socket, MaxMessage, ct) is { } text)
            {
                var message = DeviceJson.Read(text);
                if (deviceId is not null) Touch(deviceId);
                switch (message)
                {
                    case { Type: DeviceProtocol.Hello, Hello: { } hello } when SafeId.IsValid(hello.DeviceId):
                        if (deviceId is not null && deviceId != hello.DeviceId) Leave(deviceId, link);
                        deviceId = hello.DeviceId;
                        Arrive(hello, link);
                        await link.SendAsync(DeviceJson.Of(DeviceProtocol.Welcome), ct);
                        break;
                    case { Type: DeviceProtocol.State, State: { } changed } when deviceId is not null:
                        lock (gate) devices[deviceId].State = changed;
                        break;
                    case { Type: DeviceProtocol.Ping }:
                        await link.SendAsync(DeviceJson.Of(DeviceProtocol.Pong), ct);
                        break;
                    case { Type: DeviceProtocol.Result, Result: { } result }:
                        if (!link.Answer(result)) log.LogWarning("a result for no waiting command: {Id}", result.CommandId);
                        break;
                    default:
                        log.LogWarning("ignored a device message: {Text}", text.Length > 200 ? text[..200] : text);
                        break;
                }
            }
            if (socket.State == WebSocketState.CloseReceived)
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
            log.LogInformation("device socket of {Device} closed", deviceId ?? "(no hello)");
        }
        catch (Exception e) when (e is WebSocketException or OperationCanceledException or FormatException)
        {
            log.LogInformation("device socket of {Device} ended: {Why}", deviceId ?? "(no hello)", e.Message);
        }
        finally
        {
            if (deviceId is not null) Leave(deviceId, link);
            link.Drop(deviceId is null ? "The PC" : NameOf(deviceId));
        }
    }

    public IReadOnlyList<DeviceInfo> List()
    {
        lock (gate) return [.. devices.Values.OrderBy(d => d.Hello.Name, StringComparer.OrdinalIgnoreCase).Select(d => d.Info())];
    }

    public string NameOf(string deviceId)
    {
        lock (gate) return devices.TryGetValue(deviceId, out var device) ? device.Hello.Name : deviceId;
    }

    /// <summary>Sends a command to a connected device and waits for its result.</summary>
    public async Task<DeviceResult> SendAsync(string deviceId, DeviceCommand command, TimeSpan wait)
    {
        Link link;
        string name;
        lock (gate)
        {
            var device = devices.GetValueOrDefault(deviceId)
                ?? throw new HubError(404, $"No PC with the id {deviceId} has connected to this server.", "unknown_device");
            name = device.Hello.Name;
            link = device.Link ?? throw new HubError(409, $"{name} is not connected.", "device_offline");
        }
        var answer = link.Expect(command.CommandId);
        try
        {
            await link.SendAsync(new DeviceMessage(DeviceProtocol.Command, Command: command), CancellationToken.None);
            return await answer.WaitAsync(wait);
        }
        catch (TimeoutException)
        {
            throw new HubError(409, $"{name} did not answer within {wait.TotalSeconds:0} seconds.", "timeout");
        }
        catch (WebSocketException)
        {
            throw new HubError(409, $"{name} is not connected.", "device_offline");
        }
        finally
        {
            link.Forget(command.CommandId);
        }
    }

    /// <summary>Records a wake request; the stand-in sends no Wake-on-LAN packet.</summary>
    public string Wake(string deviceId)
    {
        lock (gate)
        {
            var device = devices.GetValueOrDefault(deviceId)
                ?? throw new HubError(404, $"No PC with the id {deviceId} has connected to this server.", "unknown_device");
            var name = device.Hello.Name;
            log.LogInformation("wake requested for {Device} ({Mac}); no packet sent", deviceId, device.Hello.MacAddress);
            return device.Link is not null
                ? $"{name} is already on."
                : $"Wake-on-LAN for {name} ({device.Hello.MacAddress}) recorded; the stand-in sends no packet.";
        }
    }

    /// <summary>Asks a PC to add an app by its path, and keeps the app in what the hub knows of it.</summary>
    public async Task<DeviceApp> AddAppAsync(string deviceId, string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            throw new HubError(400, AppFileErrors.Message(AppFileErrors.InvalidPath, "Enter the app's path."));
        var result = await SendAsync(deviceId, DeviceCommand.Of(DeviceProtocol.AddApp, path: path.Trim()), TimeSpan.FromSeconds(60));
        if (!result.Ok || result.App is not { } app)
            throw new HubError(422, AppFileErrors.Message(result.Error, $"The PC could not add the app ({result.Error ?? "no reason given"})."));
        lock (gate)
        {
            var device = devices[deviceId];
            if (device.Hello.Apps?.All(a => a.Id != app.Id) ?? true)
                device.Hello = device.Hello with { Apps = [.. device.Hello.Apps ?? [], app] };
        }
        return app;
    }

    private void Arrive(DeviceHello hello, Link link)
    {
        lock (gate)
        {
            if (devices.TryGetValue(hello.DeviceId, out var known)) known.Hello = hello;
            else devices[hello.DeviceId] = known = new Device(hello);
            known.Link = link;   // a newer socket of the same PC takes over
            known.LastSeen = DateTimeOffset.UtcNow;
        }
        log.LogInformation("device {Device} ({Name}) said hello: {Apps} apps, {Displays} displays",
            hello.DeviceId, hello.Name, hello.Apps?.Count ?? 0, hello.Displays?.Count ?? 0);
    }

    private void Touch(string deviceId)
    {
        lock (gate)
            if (devices.TryGetValue(deviceId, out var device)) device.LastSeen = DateTimeOffset.UtcNow;
    }

    private void Leave(string deviceId, Link link)
    {
        lock (gate)
        {
            if (devices.TryGetValue(deviceId, out var device) && device.Link == link)
            {
                device.Link = null;
                device.LastSeen = DateTimeOffset.UtcNow;
            }
        }
    }
}

/// <summary>The television as the stand-in keeps it: on or off, and on which input, set up from Home Assistant's settings.</summary>
public sealed class Television(State state)
{
    private readonly Lock gate = new();
    private bool on;
    private string input = "";

    private HomeAssistantConfig Settings => state.Config.HomeAssistant;

    private static bool Ready(HomeAssistantConfig ha) => ha.Enabled && ha.BaseUrl.Length > 0 && ha.Token.Length > 0;

    public TelevisionStatus Status()
    {
        var ha = Settings;
        lock (gate) return new TelevisionStatus(Ready(ha) && ha.TvEntityId.Length > 0, on ? input : "", Ready(ha));
    }

    public TelevisionPlayers Players()
    {
        var ha = Settings;
        return Problem(ha, null) is { } why
            ? new TelevisionPlayers(why, [])
            : new TelevisionPlayers(null, [new HaEntityChoice(ha.TvEntityId, NameOf(ha.TvEntityId))]);
    }

    public TelevisionInputs Inputs(string? entity)
    {
        var ha = Settings;
        if (Problem(ha, entity) is { } why)
            return new TelevisionInputs(why, []);
        lock (gate) return new TelevisionInputs(null, [.. new[] { ha.TvInput, input }.Where(i => i.Length > 0).Distinct()]);
    }

    public string On(string? wanted, string? entity)
    {
        var ha = Settings;
        if (Problem(ha, entity) is { } why)
            throw new HubError(409, why, "tv_unavailable");
        var chosen = string.IsNullOrWhiteSpace(wanted) ? ha.TvInput : wanted.Trim();
        lock (gate)
        {
            on = true;
            input = chosen;
        }
        return $"{NameOf(ha.TvEntityId)} is on, showing {(chosen.Length == 0 ? "its last input" : chosen)}.";
    }

    public string Off(string? entity)
    {
        var ha = Settings;
        if (Problem(ha, entity) is { } why)
            throw new HubError(409, why, "tv_unavailable");
        lock (gate) on = false;
        return $"{NameOf(ha.TvEntityId)} is off.";
    }

    private static string? Problem(HomeAssistantConfig ha, string? entity) =>
        !Ready(ha) ? "Home Assistant is not set up on this server, so it cannot reach the TV." :
        ha.TvEntityId.Length == 0 ? "No TV is chosen in the Home Assistant settings." :
        entity is { Length: > 0 } && entity != ha.TvEntityId ? $"This server does not know the TV {entity}." :
        null;

    /// <summary>"media_player.living_room_tv" reads as "Living Room Tv".</summary>
    private static string NameOf(string entityId) =>
        string.Join(' ', entityId[(entityId.IndexOf('.') + 1)..].Split('_', StringSplitOptions.RemoveEmptyEntries)
            .Select(word => char.ToUpperInvariant(word[0]) + word[1..]));
}

/// <summary>The button layout, and the operations pressing a button starts: its steps run in order, one button at a time.</summary>
public sealed class Buttons(DeviceHub devices, Television tv, ILogger<Buttons> log)
{
    private static readonly TimeSpan CommandWait = TimeSpan.FromSeconds(60);
    private static readonly string[] Kinds =
        [ButtonStepKinds.PcWake, ButtonStepKinds.PcSleep, ButtonStepKinds.TvOn, ButtonStepKinds.TvOff, ButtonStepKinds.OpenApp, ButtonStepKinds.CloseApp];
    private static readonly string[] Widths = [ButtonStepKinds.WidthSmall, ButtonStepKinds.WidthHalf, ButtonStepKinds.WidthFull];

    private readonly Lock gate = new();
    private ButtonLayout layout = ButtonLayout.Empty;
    private readonly Dictionary<string, OperationInfo> operations = [];
    private string? running;

    public ButtonLayout Layout()
    {
        lock (gate) return layout;
    }

    public ButtonLayout Save(ButtonLayoutUpdate update)
    {
        var sections = update.Sections ?? [];
        if (Problem(sections) is { } why)
            throw new HubError(400, why);
        lock (gate)
        {
            if (update.BaseRevision != layout.Revision)
                throw new HubError(409, $"The buttons were changed elsewhere (now revision {layout.Revision}). Reload them and try again.");
            return layout = new ButtonLayout(layout.Revision + 1,
                [.. sections.Select(s => s with { Title = s.Title ?? "", Buttons = s.Buttons ?? [] })]);
        }
    }

    public IResult Press(string buttonId)
    {
        ButtonDef button;
        string id;
        lock (gate)
        {
            button = layout.Sections.SelectMany(s => s.Buttons).FirstOrDefault(b => b.Id == buttonId)
                ?? throw new HubError(404, "There is no such button.");
            if (running is not null)
                return Results.Json(new PressRejected("Another button is still running. Wait for it to finish.", 409, running), statusCode: 409);
            id = Guid.NewGuid().ToString("N");
            operations[id] = new OperationInfo(id, button.Id, button.Title, OperationStates.Running, null, null, DateTimeOffset.UtcNow, null,
                [.. button.Steps.Select((step, index) => new StepResult(index, step.Kind, OperationStates.StepPending))]);
            running = id;
        }
        _ = Task.Run(() => RunAsync(id, button));
        return Results.Json(new PressResponse(id));
    }

    public OperationInfo Operation(string id)
    {
        lock (gate) return operations.GetValueOrDefault(id) ?? throw new HubError(404, "There is no such operation.");
    }

    private async Task RunAsync(string id, ButtonDef button)
    {
        for (var i = 0; i < button.Steps.Count; i++)
        {
            var step = button.Steps[i];
            SetStep(id, i, OperationStates.StepRunning);
            try
            {
                SetStep(id, i, OperationStates.StepOk, message: await StepAsync(step));
            }
            catch (Exception e)
            {
                var error = e is HubError refused ? refused.Code : "failed";
                SetStep(id, i, OperationStates.StepFailed, error, e.Message);
                for (var rest = i + 1; rest < button.Steps.Count; rest++)
                    SetStep(id, rest, OperationStates.StepSkipped);
                Finish(id, OperationStates.Failed, error, $"Step {i + 1} ({step.Kind}) failed: {e.Message}");
                return;
            }
        }
        Finish(id, OperationStates.Succeeded, null, $"{button.Title}: all {button.Steps.Count} steps done.");
    }

    private async Task<string> StepAsync(ButtonStep step)
    {
        var pc = step.DeviceId ?? "";
        switch (step.Kind)
        {
            case ButtonStepKinds.PcWake:
                return devices.Wake(pc);
            case ButtonStepKinds.PcSleep:
                await CommandAsync(pc, DeviceCommand.Of(DeviceProtocol.Sleep), "go to sleep");
                return $"{devices.NameOf(pc)} is going to sleep.";
            case ButtonStepKinds.OpenApp:
                await CommandAsync(pc, DeviceCommand.Of(DeviceProtocol.OpenApp, step.AppId, step.DisplayId), $"open {step.AppId}");
                return $"{step.AppId} is open on {devices.NameOf(pc)}.";
            case ButtonStepKinds.CloseApp:
                await CommandAsync(pc, DeviceCommand.Of(DeviceProtocol.CloseApp, step.AppId), $"close {step.AppId}");
                return $"{step.AppId} is closed on {devices.NameOf(pc)}.";
            case ButtonStepKinds.TvOn:
                return tv.On(step.Input, null);
            case ButtonStepKinds.TvOff:
                return tv.Off(null);
            default:
                throw new HubError(400, $"A step of kind {step.Kind} cannot be run.", "unknown_step");
        }
    }

    private async Task CommandAsync(string deviceId, DeviceCommand command, string what)
    {
        var result = await devices.SendAsync(deviceId, command, CommandWait);
        if (!result.Ok)
            throw new HubError(409, $"{devices.NameOf(deviceId)} could not {what} ({result.Error ?? "no reason given"}).",
                result.Error ?? "command_failed");
    }

    private void SetStep(string id, int index, string stepState, string? error = null, string? message = null)
    {
        lock (gate)
        {
            var operation = operations[id];
            var steps = operation.Steps.ToList();
            steps[index] = steps[index] with { State = stepState, Error = error, Message = message };
            operations[id] = operation with { Steps = steps };
        }
    }

    private void Finish(string id, string result, string? error, string message)
    {
        lock (gate)
        {
            operations[id] = operations[id] with { State = result, Error = error, Message = message, FinishedAt = DateTimeOffset.UtcNow };
            running = null;
        }
        log.LogInformation("operation {Id}: {State} - {Message}", id, result, message);
    }

    private static string? Problem(List<ButtonSection> sections)
    {
        if (sections.Count > ButtonStepKinds.MaxSections)
            return $"There can be at most {ButtonStepKinds.MaxSections} sections.";
        var buttons = new List<ButtonDef>();
        foreach (var section in sections)
        {
            if ((section.Title ?? "").Length > ButtonStepKinds.MaxSectionTitle)
                return $"A section title can have at most {ButtonStepKinds.MaxSectionTitle} characters.";
            buttons.AddRange(section.Buttons ?? []);
        }
        if (buttons.Count > ButtonStepKinds.MaxButtons)
            return $"There can be at most {ButtonStepKinds.MaxButtons} buttons.";
        if (buttons.Any(b => string.IsNullOrWhiteSpace(b.Id)))
            return "Every button needs an id.";
        if (buttons.GroupBy(b => b.Id).FirstOrDefault(g => g.Count() > 1) is { } twice)
            return $"Two buttons have the id {twice.Key}.";
        foreach (var button in buttons)
        {
            var title = button.Title?.Trim() ?? "";
            if (title.Length is 0 || title.Length > ButtonStepKinds.MaxTitle)
                return $"A button title needs 1 to {ButtonStepKinds.MaxTitle} characters.";
            if (button.Width is not null && !Widths.Contains(button.Width))
                return $"{title}: the width must be {string.Join(", ", Widths)}.";
            var steps = button.Steps ?? [];
            if (ButtonStepOrder.Size(steps) is { } size)
                return $"{title}: {size}";
            foreach (var step in steps)
            {
                if (!Kinds.Contains(step.Kind))
                    return $"{title}: there is no step of kind {step.Kind}.";
                if (Missing(step) is { } part)
                    return $"{title}: every {step.Kind} step needs a {part}.";
            }
            if (ButtonStepOrder.Order(steps) is { } order)
                return $"{title}: {order}";
        }
        return null;
    }

    private static string? Missing(ButtonStep step) => step.Kind switch
    {
        ButtonStepKinds.PcWake or ButtonStepKinds.PcSleep => Need(step.DeviceId, "PC"),
        ButtonStepKinds.OpenApp => Need(step.DeviceId, "PC") ?? Need(step.AppId, "app") ?? Need(step.DisplayId, "display"),
        ButtonStepKinds.CloseApp => Need(step.DeviceId, "PC") ?? Need(step.AppId, "app"),
        _ => null,
    };

    private static string? Need(string? value, string what) => string.IsNullOrWhiteSpace(value) ? what : null;
}

public static class DeviceRoutes
{
    public static void MapDevices(this WebApplication app, RouteGroupBuilder signedIn, RouteGroupBuilder admin)
    {
        app.Map(HubProtocol.DevicesConnectRoute, async (HttpContext http, State state, DeviceHub hub) =>
        {
            if (!http.WebSockets.IsWebSocketRequest)
                return Http.Fail(400, "Connect to this address with a WebSocket.");
            if (state.Resolve(Http.Bearer(http.Request)) is not { } caller)
                return Http.Fail(401, "Your sign-in has ended. Sign in again.");
            using var socket = await http.WebSockets.AcceptWebSocketAsync();
            await hub.RunAsync(socket, caller, http.RequestAborted);
            return Results.Empty;
        });

        signedIn.MapGet("/devices", (DeviceHub hub) => hub.List());
        admin.MapPost("/admin/devices/{deviceId}/apps", (string deviceId, AddDeviceAppRequest request, DeviceHub hub) =>
            hub.AddAppAsync(deviceId, request.Path));

        admin.MapGet("/admin/buttons", (Buttons buttons) => buttons.Layout());
        admin.MapPut("/admin/buttons", (ButtonLayoutUpdate update, Buttons buttons) => buttons.Save(update));
        signedIn.MapPost("/buttons/{buttonId}/press", (string buttonId, Buttons buttons) => buttons.Press(buttonId));
        signedIn.MapGet("/operations/{operationId}", (string operationId, Buttons buttons) => buttons.Operation(operationId));

        signedIn.MapGet("/television", (Television tv) => tv.Status());
        signedIn.MapGet("/television/players", (Television tv) => tv.Players());
        signedIn.MapGet("/television/inputs", (string? entity, Television tv) => tv.Inputs(entity));
        signedIn.MapPost("/television/on", (TelevisionOnRequest? request, Television tv) =>
        {
            tv.On(request?.Input, request?.Entity);
            return Results.NoContent();
        });
        signedIn.MapPost("/television/off", (TelevisionOffRequest? request, Television tv) =>
        {
            tv.Off(request?.Entity);
            return Results.NoContent();
        });
    }
}
