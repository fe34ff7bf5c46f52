/*
 * Keeps the Kit's pages, the page showing and a one-line description of the signed-in account.
 * StartAsync picks the first page; the view calls it on construction. When the profile selection
 * changes, RefreshAsync recomputes the account line and the visible pages, then reloads the
 * current page or moves to the first visible one. Every navigation passes through GoAsync, which
 * leaves the old page before activating the new one.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaldeTro.Core;

namespace ZaldeTro.Kit;

/// <summary>The Kit's frame: its pages, the one showing, and who is signed in.</summary>
public sealed partial class KitViewModel : ObservableObject
{
    private readonly ProfileSelection _selection;
    private readonly AccountStore _accounts;
    private bool _isAdmin;

    public KitViewModel(IEnumerable<KitPage> pages, ProfileSelection selection, AccountStore accounts)
    {
        // Copied once in registration order; VisiblePages is always a filtered copy of this list.
        Pages = [.. pages];
        _selection = selection;
        _accounts = accounts;
        VisiblePages = Pages;
        // Changed may be raised off the UI thread, so the refresh is posted; reload: true makes
        // the showing page load again for the new account.
        _selection.Changed += () => Dispatcher.UIThread.Post(async () => await RefreshAsync(reload: true));
    }

    public IReadOnlyList<KitPage> Pages { get; }

    [ObservableProperty] public partial IReadOnlyList<KitPage> VisiblePages { get; set; }
    [ObservableProperty] public partial KitPage? Current { get; set; }
    [ObservableProperty] public partial string AccountLine { get; set; } = "Nobody";

    /// <summary>Reads who is signed in and opens the first page.</summary>
    public async Task StartAsync()
    {
        await RefreshAsync(reload: false);
        KitPage? signIn = Pages.OfType<SignInViewModel>().FirstOrDefault();
        // With no stored accounts the sign-in page opens; otherwise the first visible page other
        // than sign-in, falling back to sign-in when that is the only page.
        var start = (await _accounts.ListAsync(CancellationToken.None)).Count == 0 ? signIn : null;
        start ??= VisiblePages.FirstOrDefault(p => p != signIn) ?? signIn;
        if (start is not null) await GoAsync(start);
    }

    [RelayCommand]
    public async Task GoAsync(KitPage page)
    {
        // Leave cancels the old page's lifetime token, so its running load stops; re-entering the
        // same page still gets a fresh token in ActivateAsync.
        Current?.Leave();
        Current = page;
        await page.ActivateAsync();
    }

    /// <summary>Opens the sign-in page for <paramref name="serverUrl"/>, or the stored one.</summary>
    public void OpenSignIn(string? serverUrl)
    {
        if (Pages.OfType<SignInViewModel>().FirstOrDefault() is not { } signIn) return;
        signIn.Prefill(serverUrl);
        _ = GoAsync(signIn);
    }

    private async Task RefreshAsync(bool reload)
    {
        var account = await _selection.CurrentAccountAsync(CancellationToken.None);
        _isAdmin = account?.IsAdmin == true;
        AccountLine = account is null ? "Nobody" : $"{account.Name} on {account.ServerUrl}";
        VisiblePages = [.. Pages.Where(p => _isAdmin || !p.AdminOnly)];
        if (!reload || Current is null) return;
        // A page hidden by the new account, such as an admin-only page after a non-admin signs in,
        // is replaced by the first visible page.
        await GoAsync(VisiblePages.Contains(Current) ? Current : VisiblePages.First());
    }
}
