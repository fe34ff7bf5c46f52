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

    /// <summary>Creates the hub's first admin and signs this PC in as them through Core.</summary>
    public async Task<Account> SignInAdminAsync(string hubUrl, string email, string name, string password)
    {
        var auth = Get<AuthService>();
        await auth.SignUpAdminAsync(hubUrl, new AdminSignUpRequest(email, name, password), default);
        var login = await auth.LoginAsync(hubUrl, email, password, default);
        return await Get<SignInService>().RememberAsync(hubUrl, login.Value!, default);
    }

    public void Dispose()
    {
        Services.Dispose();
        try { Directory.Delete(Root, true); } catch (IOException) { }
    }
}
