using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Remembers a successful sign-in: finds the profile the login belongs to, stores the account
/// with its token, and marks that profile as the last one used.
/// </summary>
public sealed class SignInService
{
    private AccountStore _accounts;
    private ProfileLinker _linker;
    private ProfileStore _profiles;
    private AppChannel _channel;

    public SignInService(AccountStore accounts, ProfileLinker linker, ProfileStore profiles, AppChannel channel)
    {
        _accounts = accounts;
        _linker = linker;
        _profiles = profiles;
        _channel = channel;
    }

    public async Task<Account> RememberAsync(string serverUrl, LoginResponse login, CancellationToken ct)
    {
        var profileId = await _linker.ProfileIdForAsync(serverUrl, login, ct);

        var account = new Account(
            serverUrl, login.UserId, login.Name, login.UserEmail, login.IsAdmin,
            DeviceName.For(_channel), profileId);

        await _accounts.AddAsync(account, login.AccessToken, ct);
        await _profiles.SetLastUsedAsync(profileId, ct);

        return account;
    }
}
