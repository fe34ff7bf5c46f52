using System.Net.Http;
using ZaldeTro.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace ZaldeTro.Core;

/// <summary>
/// The client's account machinery as Microsoft DI registrations, for the host the app
/// runs in.
///
/// One HttpClient drives every server's requests; they share its connection pool, and
/// none carries its own default address.
/// </summary>
public static class AccountServices
{
    public static IServiceCollection AddAccountServices(this IServiceCollection services) => services
        .AddSingleton(new HttpClient())
        .AddSingleton<ITokenProtector>(_ => NewProtector())
        .AddSingleton<IBrowserOpener, SystemBrowserOpener>()
        .AddSingleton<HubApi>()
        .AddSingleton<ServerDiscovery>()
        .AddSingleton<AuthService>()
        .AddSingleton<OAuthService>()
        .AddSingleton<AccountStore>()
        .AddSingleton<UnlinkedProfileFinder>()
        .AddSingleton<ProfileLinker>()
        .AddSingleton<SignInService>()
        .AddSingleton<SignOutService>()
        .AddSingleton<ProfileSelection>()
        .AddSingleton<AccountApi>()
        .AddSingleton<MyAccountService>()
        .AddSingleton<OAuthLinkService>()
        .AddSingleton<AdminUserService>()
        .AddSingleton<PinClient>()
        .AddSingleton<DeviceNameRefresh>()
        .AddSingleton<IHubReachability, HubReachability>()
        .AddSingleton<ProfileOpener>()
        .AddSingleton<PinSignIn>()
        .AddSingleton<OwnPin>()
        .AddSingleton<SystemConfigService>();

    /// <summary>
    /// Sign-in tokens are stored with Windows data protection, and nothing else is
    /// implemented. A machine without that store has no way to keep a token at all,
    /// so it is stopped here rather than storing one in plain text.
    /// </summary>
    private static ITokenProtector NewProtector() =>
        OperatingSystem.IsWindows()
            ? new DpapiTokenProtector()
            : throw new PlatformNotSupportedException(
                "Carl's Console stores sign-in tokens with Windows data protection.");
}
