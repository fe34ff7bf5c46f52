using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaldeTro.Contracts;
using ZaldeTro.Core;

namespace ZaldeTro.Kit;

/// <summary>Sign in: the server's address, then the form that server asks for - its first admin, a password or the outside sign-in.</summary>
public sealed partial class SignInViewModel(
    ServerDiscovery discovery,
    AuthService auth,
    OAuthService oauth,
    SignInService signIn,
    ProfileSelection selection,
    SaveSyncOnConnect sync,
    AccountStore accounts,
    Lazy<KitViewModel> kit) : KitPage
{
    private CancellationTokenSource? _wait;

    public override string Title => "Sign in";

    [ObservableProperty] public partial string ServerText { get; set; } = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFirstAdmin), nameof(HasPasswordForm), nameof(HasOauth), nameof(OauthButtonText))]
    public partial ServerInfo? Server { get; set; }

    [ObservableProperty] public partial string Name { get; set; } = "";
    [ObservableProperty] public partial string Email { get; set; } = "";
    [ObservableProperty] public partial string Password { get; set; } = "";
    [ObservableProperty] public partial string Confirm { get; set; } = "";

    /// <summary>True while the browser is out for the outside sign-in.</summary>
    [ObservableProperty] public partial bool IsWaiting { get; set; }

    public bool IsFirstAdmin => Server is { Config.IsInitialized: false };

    public bool HasPasswordForm => Server is { Config.IsInitialized: true, Features.PasswordLogin: true };

    public bool HasOauth => Server is { Features.Oauth: true };

    public string? OauthButtonText => Server?.Config.OauthButtonText;

    /// <summary>Back to the address, filled in with <paramref name="serverUrl"/> or, when loaded, the first stored account's server.</summary>
    public void Prefill(string? serverUrl)
    {
        _wait?.Cancel();
        ServerText = serverUrl ?? "";
        Reset();
    }

    protected override async Task<string?> LoadAsync()
    {
        if (ServerText.Length == 0)
            ServerText = (await accounts.ListAsync(Lifetime)).FirstOrDefault()?.ServerUrl ?? "";
        return null;
    }

    // A new address needs finding again before any form is shown.
    partial void OnServerTextChanged(string value) => Server = null;

    [RelayCommand]
    private Task ContinueAsync() => RunAsync(async () =>
    {
        Status = null;
        var found = await discovery.ResolveAsync(ServerText, Lifetime);
        if (found.Value is not { } server || !found.IsOk) return found.Problem;
        ServerText = server.Url;
        Server = server;
        Status = server.Config.LoginPageMessage;
        return null;
    });

    [RelayCommand]
    private Task CreateAdminAsync() => RunAsync(async () =>
    {
        if (Server is not { } server) return null;
        if (PasswordRules.Check(Password, Confirm) is { } why) return why;
        var made = await auth.SignUpAdminAsync(server.Url, new AdminSignUpRequest(Email.Trim(), Name.Trim(), Password), Lifetime);
        if (!made.IsOk) return made.Problem;
        return await FinishAsync(server.Url, await auth.LoginAsync(server.Url, Email, Password, Lifetime));
    });

    [RelayCommand]
    private Task SignInAsync() => RunAsync(async () =>
        Server is { } server ? await FinishAsync(server.Url, await auth.LoginAsync(server.Url, Email, Password, Lifetime)) : null);

    [RelayCommand]
    private Task SignInOutsideAsync() => RunAsync(async () =>
    {
        if (Server is not { } server) return null;
        using var wait = _wait = CancellationTokenSource.CreateLinkedTokenSource(Lifetime);
        IsWaiting = true;
        try
        {
            return await FinishAsync(server.Url, await oauth.LoginAsync(server.Url, wait.Token));
        }
        finally
        {
            IsWaiting = false;
            _wait = null;
        }
    });

    [RelayCommand]
    private void CancelOutside() => _wait?.Cancel();

    // Remembers the account, tells everyone it is the one in use, then shows it on Accounts.
    private async Task<string?> FinishAsync(string serverUrl, ApiResult<LoginResponse> login)
    {
        if (login.Value is not { } answer || !login.IsOk) return login.Problem;
        await signIn.RememberAsync(serverUrl, answer, CancellationToken.None);
        selection.Announce();
        sync.DownloadSoon();
        Reset();
        if (kit.Value.Pages.OfType<AccountsViewModel>().FirstOrDefault() is { } page)
        {
            (page.PasswordOpen, page.Status) = (answer.ShouldChangePassword, null);
            await kit.Value.GoAsync(page);
        }
        return null;
    }

    private void Reset()
    {
        Server = null;
        Name = Email = Password = Confirm = "";
        Status = null;
    }
}
