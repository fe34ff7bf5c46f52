// Stand-in for the ZaldeTro hub server (shared/HUB.md §1), not the real one: a plain in-memory server answering
// the routes the client calls, so the client can be run and tried without the real hub. Nothing is kept on disk.
//   dotnet run --project stubs/hub -- --urls http://127.0.0.1:2284
using ZaldeTro.Contracts;
using ZaldeTro.Hub;

var builder = WebApplication.CreateBuilder(args);
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
    builder.WebHost.UseUrls("http://127.0.0.1:2284");
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Limits.MaxRequestBodySize = 1L << 30);   // save zips
builder.Logging.AddSimpleConsole(console => console.SingleLine = true).AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
builder.Services.Configure<RouteHandlerOptions>(options => options.ThrowOnBadRequest = true);
builder.Services
    .AddSingleton<State>()
    .AddSingleton<SaveStore>()
    .AddSingleton<OAuthFlow>()
    .AddSingleton<DeviceHub>()
    .AddSingleton<Television>()
    .AddSingleton<Buttons>();

var app = builder.Build();
var state = app.Services.GetRequiredService<State>();
var log = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("hub");

app.UseWebSockets();
app.Use(async (http, next) =>
{
    try
    {
        await next(http);
    }
    catch (HubError e) when (!http.Response.HasStarted)
    {
        await Http.Fail(e.Status, e.Message).ExecuteAsync(http);
    }
    catch (BadHttpRequestException e) when (!http.Response.HasStarted)
    {
        await Http.Fail(e.StatusCode, "The request was not understood: " + e.Message).ExecuteAsync(http);
    }
    log.LogInformation("{Method} {Path}{Query} -> {Status}", http.Request.Method, http.Request.Path, http.Request.QueryString, http.Response.StatusCode);
});

// ---- discovery and server info (no sign-in)
app.MapGet(HubProtocol.WellKnownRoute, (HttpRequest request) =>
    new WellKnownInfo(new WellKnownApi(Http.BaseOf(request) + HubProtocol.ApiRoot)));

var api = app.MapGroup(HubProtocol.ApiRoot);
api.MapGet("/server/ping", () => new PingResponse("pong " + DateTimeOffset.UtcNow.ToString("O")));
api.MapGet("/server/features", () => state.Features());
api.MapGet("/server/config", () => state.PublicConfig());

api.MapPost("/auth/login", (LoginRequest request) => state.Login(request));
api.MapPost("/auth/admin-sign-up", (AdminSignUpRequest request) => state.SignUpAdmin(request));

// ---- everything below needs a bearer token of a live session
var signedIn = api.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    var http = context.HttpContext;
    if (state.Resolve(Http.Bearer(http.Request)) is not { } caller)
        return Http.Fail(401, "Your sign-in has ended. Sign in again.");
    http.Items[typeof(Caller)] = caller;
    return await next(context);
});
var admin = signedIn.MapGroup("").AddEndpointFilter(async (context, next) =>
    context.HttpContext.Me().User.IsAdmin ? await next(context) : Http.Fail(403, "Only an administrator can do this."));

signedIn.MapPost("/auth/logout", (HttpContext http) => state.Logout(http.Me()));
signedIn.MapPost("/auth/change-password", (ChangePasswordRequest request, HttpContext http) => state.ChangePassword(http.Me(), request));
signedIn.MapPost("/auth/pin-login", (PinLoginRequest request) => state.PinLogin(request));

signedIn.MapGet("/users/me", (HttpContext http) => state.Me(http.Me()));
signedIn.MapPut("/users/me/pin", (SetPinRequest request, HttpContext http) => state.SetPin(http.Me(), request));

signedIn.MapGet("/sessions", (HttpContext http) => state.Sessions(http.Me()));
signedIn.MapPut("/sessions/current", (SessionRenameRequest request, HttpContext http) =>
{
    state.RenameSession(http.Me(), request);
    return Results.NoContent();
});
signedIn.MapDelete("/sessions/{id:guid}", (Guid id, HttpContext http) =>
{
    state.EndSession(http.Me(), id);
    return Results.NoContent();
});

admin.MapGet("/admin/users", () => state.Users());
admin.MapPost("/admin/users", (CreateUserRequest request) => state.Create(request));
admin.MapPut("/admin/users/{id:guid}", (Guid id, UpdateUserRequest request) => state.Update(id, request));
admin.MapDelete("/admin/users/{id:guid}", (Guid id, HttpContext http, SaveStore saves) =>
{
    var deleted = state.Delete(http.Me(), id);
    saves.Forget(id);
    return deleted;
});

admin.MapGet("/system-config", () => state.MaskedConfig());
admin.MapPut("/system-config", (SystemConfig config) => state.SaveConfig(config));
admin.MapPost("/admin/home-assistant/test", (HomeAssistantConfig config, CancellationToken ct) => Probes.TestHomeAssistantAsync(config, ct));
admin.MapPost("/admin/home-assistant/choices", (HomeAssistantConfig config, CancellationToken ct) => Probes.HomeAssistantChoicesAsync(config, ct));
admin.MapPost("/admin/mqtt/test", (MqttConfig config, CancellationToken ct) => Probes.TestMqttAsync(config, ct));
admin.MapPost("/admin/oauth/unlink-all", () => new { count = state.UnlinkAll() });

app.MapOAuth(api, signedIn);
signedIn.MapSaves();
app.MapDevices(signedIn, admin);

app.Run();

/// <summary>The small pieces every route file shares.</summary>
public static class Http
{
    public sealed record Problem(string Message);

    public static IResult Fail(int status, string message) => Results.Json(new Problem(message), statusCode: status);

    public static string? Bearer(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith(HubProtocol.BearerScheme + " ", StringComparison.OrdinalIgnoreCase)
            ? header[(HubProtocol.BearerScheme.Length + 1)..].Trim()
            : null;
    }

    /// <summary>The caller the sign-in filter found for this request.</summary>
    public static Caller Me(this HttpContext http) => (Caller)http.Items[typeof(Caller)]!;

    /// <summary>This server's own address as the client reached it, for links it hands out.</summary>
    public static string BaseOf(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";
}
