using Avalonia.Headless.XUnit;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Kit;
using ZaldeTro.Tests.Support;
using static ZaldeTro.Tests.Support.Steps;

namespace ZaldeTro.Tests.Kit;

public class SignInAndAccountsTests
{
    private const string Email = "ada@home.test";
    private const string Password = "Ada-Pass-1234";

    [AvaloniaFact]
    public async Task The_first_admin_is_created_and_signed_in()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var kit = host.Get<KitViewModel>();
        await kit.StartAsync();
        var page = Assert.IsType<SignInViewModel>(kit.Current);

        // The address is typed without its scheme. After Continue, the page shows the full hub
        // URL.
        page.ServerText = hub.Url.Replace("http://", "");
        await page.ContinueCommand.ExecuteAsync(null);
        // A hub with no users yet puts the page into creating the first administrator.
        Assert.True(page.IsFirstAdmin);
        Assert.Equal(hub.Url, page.ServerText);

        (page.Name, page.Email, page.Password, page.Confirm) = ("Ada", Email, Password, Password + "x");
        // The confirmation differs from the password by one character, so the admin is not created
        // and the Kit stays on this page.
        await page.CreateAdminCommand.ExecuteAsync(null);
        Assert.Equal(PasswordRules.Mismatch, page.Error);
        Assert.Same(page, kit.Current);

        page.Confirm = Password;
        await page.CreateAdminCommand.ExecuteAsync(null);

        var accounts = Assert.IsType<AccountsViewModel>(kit.Current);
        Assert.Equal("Ada", accounts.Me?.Name);
        Assert.True(accounts.Current?.IsAdmin);
        Assert.True(Assert.Single(accounts.Sessions).IsCurrent);
        Assert.False(page.IsFirstAdmin);   // back on Sign in, the address comes first again
        // The account line is updated asynchronously, so Until polls for it instead of asserting
        // at once.
        await Until(() => kit.AccountLine == $"Ada on {hub.Url}");
    }

    [AvaloniaFact]
    public async Task A_wrong_password_shows_the_hub_s_message()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var kit = await SignedUpAsync(host, hub);

        // This starts sign-in again from outside the page. The page is read once it has finished
        // loading.
        host.Get<IKitSignIn>().Begin(null!);
        await Until(() => kit.Current is SignInViewModel { IsBusy: false });
        var page = (SignInViewModel)kit.Current!;
        // The hub address from the earlier sign-up is filled in already.
        Assert.Equal(hub.Url, page.ServerText);

        await page.ContinueCommand.ExecuteAsync(null);
        (page.Email, page.Password) = (Email, "Not-The-Pass-1");
        await page.SignInCommand.ExecuteAsync(null);

        // The error text is the hub's own message, shown as it is.
        Assert.Equal("The email or password is not right.", page.Error);
        Assert.Same(page, kit.Current);
    }

    [AvaloniaFact]
    public async Task An_account_is_switched_to_and_signed_out()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var kit = await SignedUpAsync(host, hub);
        var page = await AddMemberAsync(host, kit);
        Assert.Equal("Bo", page.Current?.Name);
        await Until(() => kit.AccountLine.StartsWith("Bo "));
        // The current account is now the member, so the administrator's page is hidden.
        Assert.DoesNotContain(kit.VisiblePages, p => p is AdminViewModel);   // a member does not see Users & server

        // This switches back to the administrator's account, and it becomes both the current
        // account and the account shown as signed in.
        await page.UseCommand.ExecuteAsync(page.Accounts.Single(a => a.Account.Name == "Ada"));
        Assert.Equal("Ada", page.Current?.Name);
        Assert.Equal("Ada", page.Me?.Name);

        var ada = page.Accounts.Single(a => a.IsCurrent);
        await page.SignOutCommand.ExecuteAsync(ada);
        Assert.Equal(2, page.Accounts.Count);   // the first press only asks for a second
        await page.SignOutCommand.ExecuteAsync(ada);

        Assert.Equal("Bo", Assert.Single(page.Accounts).Account.Name);
        Assert.Equal("Bo", page.Current?.Name);
        // After the second press the account's stored token is gone as well.
        Assert.Null(await host.Get<AccountStore>().GetTokenAsync(ada.Account.Key, default));
    }

    [AvaloniaFact]
    public async Task The_password_is_changed()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var page = (AccountsViewModel)(await SignedUpAsync(host, hub)).Current!;

        (page.CurrentPassword, page.NewPassword, page.ConfirmPassword) = ("Wrong-Pass-1", "New-Pass-5678", "New-Pass-5678");
        // The current password is wrong, and the error comes back from the hub.
        await page.ChangePasswordCommand.ExecuteAsync(null);
        Assert.Equal("The current password is not right.", page.Error);

        (page.CurrentPassword, page.ConfirmPassword) = (Password, "New-Pass-567");
        // The current password is now right, but the two new passwords differ, so the page refuses
        // before changing anything.
        await page.ChangePasswordCommand.ExecuteAsync(null);
        Assert.Equal(PasswordRules.Mismatch, page.Error);

        page.ConfirmPassword = "New-Pass-5678";
        await page.ChangePasswordCommand.ExecuteAsync(null);

        Assert.Null(page.Error);
        // Signing in directly with the new password proves that the hub changed it.
        Assert.True((await host.Get<AuthService>().LoginAsync(hub.Url, Email, "New-Pass-5678", default)).IsOk);
    }

    [AvaloniaFact]
    public async Task A_PIN_set_on_Accounts_is_taken_by_the_Cartridge_s_PIN_check()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var page = (AccountsViewModel)(await SignedUpAsync(host, hub)).Current!;
        // An account without a PIN is asked to choose one.
        Assert.Equal(OwnPin.Choose, page.PinTitle);

        (page.NewPin, page.ConfirmPin) = ("1234", "1235");
        // The confirmation differs, so no PIN is set.
        await page.SetPinCommand.ExecuteAsync(null);
        Assert.Equal(OwnPin.Mismatch, page.Error);

        page.ConfirmPin = "1234";
        await page.SetPinCommand.ExecuteAsync(null);
        Assert.True(page.HasPin);

        // Ada leaves this PC to Bo; her profile stays on the Cartridge's list, behind her PIN.
        page = await AddMemberAsync(host, host.Get<KitViewModel>());
        var ada = page.Accounts.Single(a => a.Account.Name == "Ada");
        // Sign-out takes two presses. Afterwards the administrator's profile has no session on
        // this PC, but it is still offered as a choice.
        await page.SignOutCommand.ExecuteAsync(ada);
        await page.SignOutCommand.ExecuteAsync(ada);
        var choice = (await host.Get<ProfileChoices>().ListAsync(default)).Single(c => c.Name == "Ada");
        Assert.False(choice.HasSession);

        var pins = host.Get<PinFlow>();
        // The prompt is for the online PIN step on that profile. A wrong PIN is refused, and the
        // one set on Accounts is accepted.
        var prompt = new PinPrompt(choice, AccessStep.PinOnline);
        Assert.Equal(PinResult.WrongPin, (await pins.SubmitAsync(prompt, "9999", default)).Result);
        Assert.True((await pins.SubmitAsync(prompt, "1234", default)).IsAccepted);
        var kit = host.Get<KitViewModel>();   // the Kit follows the Cartridge's pick
        await Until(() => kit.AccountLine.StartsWith("Ada "));
        // Once the administrator is the pick again, the administrator's page is visible once more.
        Assert.Contains(kit.VisiblePages, p => p is AdminViewModel);
    }

    [AvaloniaFact]
    public async Task The_outside_sign_in_is_linked_and_then_signs_in()
    {
        using var hub = new HubStandIn();
        using var host = new AppHost();
        var kit = await SignedUpAsync(host, hub);
        var page = (AccountsViewModel)kit.Current!;
        // The stubs folder is put first on PATH, so the stub named xdg-open found there is run
        // instead of a browser when the page opens a link.
        var browser = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/xdg-open"));
        var path = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", browser + Path.PathSeparator + path);
        try
        {
            // Outside sign-in is switched on in the hub's server configuration. A null result
            // means the save succeeded.
            Assert.Null(await host.Get<ServerConfigStore>().SaveAsync(page.Current!,
                c => ApiResult<SystemConfig>.Ok(c with { Oauth = c.Oauth with { Enabled = true } }), default));
            // Activating again re-reads the configuration, so the link option appears.
            await page.ActivateAsync();
            Assert.True(page.ShowsOauth);

            await page.LinkCommand.ExecuteAsync(null);
            Assert.Null(page.Error);
            Assert.True(page.IsLinked);

            // Sign-in through the linked outside account must return the Kit to the same Accounts
            // page, showing a second session for the same email.
            kit.OpenSignIn(hub.Url);
            var signIn = Assert.IsType<SignInViewModel>(kit.Current);
            await signIn.ContinueCommand.ExecuteAsync(null);
            Assert.True(signIn.HasOauth);
            await signIn.SignInOutsideCommand.ExecuteAsync(null);

            Assert.Same(page, kit.Current);
            Assert.Equal(Email, page.Me?.Email);
            Assert.Equal(2, page.Sessions.Count);
        }
        finally
        {
            // PATH is restored in finally, so a failed assertion does not leave the stub ahead for
            // other tests.
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    private static Task<KitViewModel> SignedUpAsync(AppHost host, HubStandIn hub) => SignUpOnKitAsync(host, hub.Url, Email, Password);

    // Ada makes Bo an account on the hub; Bo signs in on this PC through "Add an account".
    private static async Task<AccountsViewModel> AddMemberAsync(AppHost host, KitViewModel kit)
    {
        var page = (AccountsViewModel)kit.Current!;
        var made = await host.Get<AdminUserService>().CreateAsync(page.Current!, new CreateUserRequest("bo@home.test", "Bo", "Bo-Pass-1234", false, false), default);
        Assert.True(made.IsOk);
        // Add an account opens the sign-in page. The test waits until it is idle before
        // continuing.
        page.AddAccountCommand.Execute(null);
        var signIn = Assert.IsType<SignInViewModel>(kit.Current);
        await Until(() => !signIn.IsBusy);
        await signIn.ContinueCommand.ExecuteAsync(null);
        (signIn.Email, signIn.Password) = ("bo@home.test", "Bo-Pass-1234");
        await signIn.SignInCommand.ExecuteAsync(null);
        return Assert.IsType<AccountsViewModel>(kit.Current);
    }
}
