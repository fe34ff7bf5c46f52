namespace ZaldeTro.Core;

/// <summary>
/// Signs an account out: when a token is stored, tells the server this device is gone, then
/// drops the account and its token.
/// </summary>
public sealed class SignOutService
{
    private AccountStore _accounts;
    private AuthService _auth;

    public SignOutService(AccountStore accounts, AuthService auth)
    {
        _accounts = accounts;
        _auth = auth;
    }

    public async Task SignOutAsync(Account account, CancellationToken ct)
    {
        var token = await _accounts.GetTokenAsync(account.Key, ct);

        if (token is not null)
            await _auth.LogoutAsync(account.ServerUrl, token, ct);

        await _accounts.RemoveAsync(account.Key, ct);
    }
}
