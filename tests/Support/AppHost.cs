using Microsoft.Extensions.DependencyInjection;
using ZaldeTro.App;
using ZaldeTro.Contracts;
using ZaldeTro.Core;

namespace ZaldeTro.Tests.Support;

/// <summary>The service provider as <see cref="AppComposition.Build(AppChannel, AppDataPaths)"/> makes it, over a temporary data folder.</summary>
public sealed class AppHost : IDisposable
{
    public AppHost()
    {
        Root = Directory.CreateTempSubdirectory("zaldetro-app-").FullName;
        Paths = new AppDataPaths(Path.Combine(Root, "data"), Path.Combine(Root, "saves"));
        Services = AppComposition.Build(AppChannel.Prod, Paths);
    }

    public string Root { get; }
    public AppDataPaths Paths { get; }
    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Creates the hub's first admin (unless there is one) and signs this PC in as them through Core.</summary>
    public async Task<Account> SignInAdminAsync(string hubUrl, string email, string name, string password)
    {
        await Get<AuthService>().SignUpAdminAsync(hubUrl, new AdminSignUpRequest(email, name, password), default);
        return await SignInAsync(hubUrl, email, password);
    }

    /// <summary>Has <paramref name="admin"/> make a member on the hub, and signs this PC in as them too.</summary>
    public async Task<Account> SignInMemberAsync(Account admin, string email, string name, string password)
    {
        await Get<AdminUserService>().CreateAsync(admin, new CreateUserRequest(email, name, password, false, false), default);
        return await SignInAsync(admin.ServerUrl, email, password);
    }

    /// <summary>Signs in as the hub's administrator and gives the hub a TV, as its Home Assistant settings do.</summary>
    public async Task<Account> SignInWithTvAsync(string hubUrl)
    {
        var admin = await SignInAdminAsync(hubUrl, "ann@example.test", "Ann", "Den-Pass-1234");
        await Get<ServerConfigStore>().SaveAsync(admin, c => ApiResult<SystemConfig>.Ok(c with
        {
            HomeAssistant = c.HomeAssistant with { Enabled = true, BaseUrl = "http://127.0.0.1:8123", Token = "t", TvEntityId = "media_player.den_tv" },
        }), default);
        return admin;
    }

    private async Task<Account> SignInAsync(string hubUrl, string email, string password)
    {
        var login = await Get<AuthService>().LoginAsync(hubUrl, email, password, default);
        return await Get<SignInService>().RememberAsync(hubUrl, login.Value!, default);
    }

    public void Dispose()
    {
        Services.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
