using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Decides which part of the household is picked out and how that choice is
/// remembered.
///
/// Almost everything the app does reads the current pick rather than being given it.
/// A screen that builds its body once when it shows would keep drawing whoever was
/// picked when it opened, so each screen re-draws itself on the <see cref="Changed"/>
/// signal from here.</summary>
public sealed class ProfileSelection
{
    private AccountStore Accounts { get; }
    private ProfileStore Profiles { get; }
    private SignOutService SignOut { get; }

    public ProfileSelection(AccountStore accounts, ProfileStore profiles, SignOutService signOut)
    {
        Accounts = accounts;
        Profiles = profiles;
        SignOut = signOut;
    }

    /// <summary>Fires when the current pick changes. A signal rather than a result: the
    /// screen reads what the store says at the time it asks.</summary>
    public event Action? Changed;

    /// <summary>The account currently in use.</summary>
    public Task<Account?> CurrentAccountAsync(CancellationToken ct) => Accounts.GetCurrentAsync(ct);

    /// <summary>Who is in use now.</summary>
    public async Task<Profile?> CurrentAsync(CancellationToken ct)
    {
        Account? account = await CurrentAccountAsync(ct);
        return account is null ? null : new Profile(account.ProfileId, account.Name, 0);
    }

    /// <summary>Makes one household member the current account and remembers their
    /// profile as last-used, then tells every screen.</summary>
    public async Task SelectAsync(Account account, CancellationToken ct)
    {
        await Accounts.SelectAsync(account.Key, ct);
        await Profiles.SetLastUsedAsync(account.ProfileId, ct);
        Announce();
    }

    /// <summary>Signs the person out and picks whoever the store then has as current.
    /// The sign-out is always made first. Gives nothing when there is no one left to
    /// pick.</summary>
    public async Task<Account?> SignOutAndSelectNextAsync(Account account, CancellationToken ct)
    {
        await SignOut.SignOutAsync(account, ct);
        Announce();
        Account? next = await Accounts.GetCurrentAsync(ct);
        if (next is null) return null;
        await SelectAsync(next, ct);
        return next;
    }

    /// <summary>Tells every screen that the current pick moved. Used by a screen that
    /// changes it itself rather than through SelectAsync.</summary>
    public void Announce() => Changed?.Invoke();
}
