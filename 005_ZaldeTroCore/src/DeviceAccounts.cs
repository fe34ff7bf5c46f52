namespace ZaldeTro.Core;

/// <summary>
/// One person's login as far as reaching one device goes: which account, and the secret a device accepts for it.
/// </summary>
public record DeviceLogin(Account Account, string Token);

/// <summary>
/// Chooses whose login opens the socket to a device. Unlike the device registry this also offers non-administrators,
/// always ordered with administrators first.
/// </summary>
public sealed class DeviceAccounts(AccountStore accounts)
{
    /// <summary>The login to open the common socket under: the administrator when there is one, else any account.</summary>
    public async Task<Account?> PreferredAsync(CancellationToken ct)
    {
        var ordered = await OrderedAsync(ct);
        return ordered.FirstOrDefault();
    }

    /// <summary>
    /// The <paramref name="failures"/>-th login to put on the common socket. Every login that has a stored token is offered in
    /// turn across reconnects.
    /// </summary>
    public async Task<DeviceLogin?> ChooseAsync(int failures, CancellationToken ct)
    {
        var usable = new List<DeviceLogin>();
        foreach (var account in await OrderedAsync(ct))
        {
            var token = await accounts.GetTokenAsync(account.Key, ct);
            if (token is not null)
            {
                usable.Add(new DeviceLogin(account, token));
            }
        }

        return usable.Count == 0 ? null : usable[failures % usable.Count];
    }

    private async Task<IReadOnlyList<Account>> OrderedAsync(CancellationToken ct)
    {
        return (await accounts.ListAsync(ct)).OrderByDescending(a => a.IsAdmin).ToList();
    }
}
