using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaldeTro.Contracts;
using ZaldeTro.Core;

namespace ZaldeTro.Kit;

/// <summary>Accounts: the accounts on this PC, and the one in use - its password, PIN, outside sign-in and sessions.</summary>
public sealed partial class AccountsViewModel(
    ProfileSelection selection,
    AccountStore store,
    MyAccountService mine,
    OwnPin pin,
    OAuthLinkService link,
    Lazy<KitViewModel> kit) : KitPage
{
    private CancellationTokenSource? _wait;

    public override string Title => "Accounts";

    [ObservableProperty] public partial IReadOnlyList<AccountRow> Accounts { get; set; } = [];

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasCurrent), nameof(ShowsPassword), nameof(ShowsOauth))]
    public partial Account? Current { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Facts), nameof(HasPin), nameof(PinTitle), nameof(IsLinked))]
    public partial UserDto? Me { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsPassword), nameof(ShowsOauth))]
    public partial ServerFeatures? Features { get; set; }

    [ObservableProperty] public partial IReadOnlyList<SessionRow> Sessions { get; set; } = [];

    [ObservableProperty] public partial bool PasswordOpen { get; set; }
    [ObservableProperty] public partial string CurrentPassword { get; set; } = "";
    [ObservableProperty] public partial string NewPassword { get; set; } = "";
    [ObservableProperty] public partial string ConfirmPassword { get; set; } = "";
    [ObservableProperty] public partial bool SignOutOthers { get; set; }

    [ObservableProperty] public partial string CurrentPin { get; set; } = "";
    [ObservableProperty] public partial string NewPin { get; set; } = "";
    [ObservableProperty] public partial string ConfirmPin { get; set; } = "";

    /// <summary>True while the browser is out for linking the outside sign-in.</summary>
    [ObservableProperty] public partial bool IsLinking { get; set; }

    public bool HasCurrent => Current is not null;

    public bool ShowsPassword => HasCurrent && Features?.PasswordLogin == true;

    public bool ShowsOauth => HasCurrent && Features?.Oauth == true;

    public bool HasPin => Me?.HasPin == true;

    public string PinTitle => HasPin ? "Change my PIN" : OwnPin.Choose;

    public bool IsLinked => Me?.OauthId is not null;

    /// <summary>My account as the hub has it.</summary>
    public IReadOnlyList<AccountFact> Facts => Me is not { } me ? [] :
    [
        new("Name", me.Name),
        new("Email", me.Email),
        new("Role", me.IsAdmin ? "Administrator" : "Member"),
        new("Server", Current?.ServerUrl),
        new("PIN", me.HasPin ? "Set" : "Not set"),
        new("Outside sign-in", me.OauthId ?? "Not linked"),
    ];

    protected override async Task<string?> LoadAsync()
    {
        Disarm();
        while (true)
        {
            try
            {
                return await ReadAsync(Lifetime);
            }
            // The Kit reloaded this page while it was reading (a change of account does): read again.
            catch (OperationCanceledException) when (!Lifetime.IsCancellationRequested) { }
        }
    }

    private async Task<string?> ReadAsync(CancellationToken ct)
    {
        var cur = await selection.CurrentAccountAsync(ct);
        Accounts = [.. (await store.ListAsync(ct)).Select(a => new AccountRow(a, a.Key == cur?.Key))];
        Current = cur;
        if (cur is null)
        {
            (Me, Features, Sessions) = (null, null, []);
            return null;
        }

        var overview = await mine.OverviewAsync(cur, ct);
        (Me, Features) = (overview.Me, overview.Features);
        var sessions = await mine.SessionsAsync(cur, ct);
        Sessions = [.. (sessions.Value ?? []).Select(s => new SessionRow(s))];
        return overview.Error ?? (sessions.IsOk ? null : sessions.Problem);
    }

    [RelayCommand]
    private Task UseAsync(AccountRow row) => RunAsync(async () =>
    {
        Status = null;
        await selection.SelectAsync(row.Account, CancellationToken.None);
        return await LoadAsync();
    });

    [RelayCommand]
    private Task SignOutAsync(AccountRow row) => RunAsync(async () =>
    {
        if (!Confirmed("out " + row.Account.Key, $"Press Sign out again to sign {row.Account.Name} out of this PC.")) return null;
        await selection.SignOutAndSelectNextAsync(row.Account, CancellationToken.None);
        Status = $"{row.Account.Name} is signed out.";
        return await LoadAsync();
    });

    [RelayCommand]
    private void AddAccount() => kit.Value.OpenSignIn(null);

    [RelayCommand]
    private Task ChangePasswordAsync() => RunAsync(async () =>
    {
        Status = null;
        if (Current is not { } cur) return null;
        if (PasswordRules.CheckChange(CurrentPassword, NewPassword, ConfirmPassword) is { } why) return why;
        var changed = await mine.ChangePasswordAsync(cur, new ChangePasswordRequest(CurrentPassword, NewPassword, SignOutOthers), CancellationToken.None);
        if (!changed.IsOk) return changed.Problem;
        CurrentPassword = NewPassword = ConfirmPassword = "";
        Status = "Your password is changed.";
        return await LoadAsync();
    });

    [RelayCommand]
    private Task SetPinAsync() => RunAsync(async () =>
    {
        Status = null;
        if (Current is not { } cur) return null;
        if (OwnPin.Check(NewPin, ConfirmPin) is { } why) return why;
        if (await pin.SetAsync(cur, CurrentPin, NewPin, CancellationToken.None) is { } refused) return refused;
        CurrentPin = NewPin = ConfirmPin = "";
        Status = "Your PIN is set.";
        return await LoadAsync();
    });

    [RelayCommand]
    private Task LinkAsync() => RunAsync(async () =>
    {
        Status = null;
        if (Current is not { } cur) return null;
        using var wait = _wait = CancellationTokenSource.CreateLinkedTokenSource(Lifetime);
        IsLinking = true;
        try
        {
            var linked = await link.LinkAsync(cur, wait.Token);
            if (!linked.IsOk) return linked.Problem;
        }
        finally
        {
            IsLinking = false;
            _wait = null;
        }
        Status = "The outside sign-in is linked.";
        return await LoadAsync();
    });

    [RelayCommand]
    private void CancelLink() => _wait?.Cancel();

    [RelayCommand]
    private Task UnlinkAsync() => RunAsync(async () =>
    {
        if (Current is not { } cur) return null;
        if (!Confirmed("unlink", "Press Unlink again to unlink the outside sign-in.")) return null;
        var unlinked = await mine.UnlinkOauthAsync(cur, CancellationToken.None);
        if (!unlinked.IsOk) return unlinked.Problem;
        Status = "The outside sign-in is unlinked.";
        return await LoadAsync();
    });

    [RelayCommand]
    private Task EndSessionAsync(SessionRow row) => RunAsync(async () =>
    {
        if (Current is not { } cur) return null;
        if (!Confirmed("end " + row.Session.Id, $"Press End again to end the session on {row.Session.DeviceName}.")) return null;
        var ended = await mine.EndSessionAsync(cur, row.Session.Id, CancellationToken.None);
        if (!ended.IsOk) return ended.Problem;
        Status = $"The session on {row.Session.DeviceName} is ended.";
        return await LoadAsync();
    });
}

/// <summary>One account on this PC.</summary>
public sealed record AccountRow(Account Account, bool IsCurrent)
{
    public string Detail => $"{Account.Email} on {Account.ServerUrl}";
}

/// <summary>One session of my account on the hub.</summary>
public sealed record SessionRow(SessionInfo Session)
{
    public bool IsCurrent => Session.Current;

    public string Detail => $"Signed in {Session.CreatedAt.ToLocalTime():g}, last seen {Session.LastSeenAt.ToLocalTime():g}"
        + (Session.Current ? " - this PC" : "");
}

/// <summary>A line of my account: what it is and its value.</summary>
public sealed record AccountFact(string Label, string? Value);
