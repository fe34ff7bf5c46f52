using System.Security.Cryptography;
using System.Text;

namespace ZaldeTro.Core;

/// <summary>
/// The local list of signed-in servers and accounts, plus each account's sign-in key.
///
/// The list is a file. The keys are in a second file, every key encrypted on its own with
/// <see cref="ITokenProtector"/> before the file reaches the disk, and decrypted only here,
/// the moment one is needed.
/// </summary>
public sealed class AccountStore
{
    private readonly AppDataPaths _paths;
    private readonly AtomicJsonStore _json;
    private readonly ITokenProtector _protector;

    public AccountStore(AppDataPaths paths, AtomicJsonStore json, ITokenProtector protector)
    {
        _paths = paths;
        _json = json;
        _protector = protector;
    }

    /// <summary>Every saved account, in the order they were added.</summary>
    public async Task<IReadOnlyList<Account>> ListAsync(CancellationToken ct)
    {
        var data = await LoadAsync(ct);
        return data.Accounts;
    }

    /// <summary>The account the next client commands default to, if any remain.</summary>
    public async Task<Account?> GetCurrentAsync(CancellationToken ct)
    {
        var data = await LoadAsync(ct);
        return data.Accounts.FirstOrDefault(a => a.Key == data.CurrentKey) ?? data.Accounts.FirstOrDefault();
    }

    public async Task<Account?> FindAsync(string serverUrl, Guid userId, CancellationToken ct)
    {
        var accounts = await ListAsync(ct);
        return accounts.FirstOrDefault(a => a.ServerUrl == serverUrl && a.UserId == userId);
    }

    /// <summary>The account's sign-in key, decrypted — or <c>null</c> if nothing is saved under that key.</summary>
    public async Task<string?> GetTokenAsync(string key, CancellationToken ct)
    {
        var tokens = await LoadTokensAsync(ct);
        if (!tokens.TryGetValue(key, out var protectedToken))
            return null;

        return Encoding.UTF8.GetString(_protector.Unprotect(Convert.FromBase64String(protectedToken)));
    }

    /// <summary>Saves an account and makes it the current one, replacing any saved already under the same key.</summary>
    public async Task AddAsync(Account account, string token, CancellationToken ct)
    {
        var protectedToken = Convert.ToBase64String(_protector.Protect(Encoding.UTF8.GetBytes(token)));
        await UpdateTokensAsync(tokens => { tokens[account.Key] = protectedToken; return tokens; }, ct);

        await _json.UpdateAsync(_paths.AccountsFile, EmptyData, data =>
        {
            var updated = data.Accounts.Where(a => a.Key != account.Key).ToList();
            updated.Add(account);
            return data with { Accounts = [.. updated], CurrentKey = account.Key };
        }, ct);
    }

    /// <summary>Replaces a saved account in place; an account that is not saved is left unsaved.</summary>
    public async Task UpdateAsync(Account account, CancellationToken ct) =>
        await _json.UpdateAsync(_paths.AccountsFile, EmptyData, data =>
            data.Accounts.Any(a => a.Key == account.Key)
                ? data with
                {
                    Accounts = [.. data.Accounts.Select(a => a.Key == account.Key ? account : a)],
                }
                : null, ct);

    /// <summary>Makes an account the one the next client commands default to.</summary>
    public Task SelectAsync(string key, CancellationToken ct) =>
        _json.UpdateAsync(_paths.AccountsFile, EmptyData, data =>
            data.Accounts.Any(a => a.Key == key) ? data with { CurrentKey = key } : null, ct);

    /// <summary>Forgets an account — its record, its key, and the current pointer if it was ours.</summary>
    public async Task RemoveAsync(string key, CancellationToken ct)
    {
        await UpdateTokensAsync(tokens => tokens.Remove(key) ? tokens : null, ct);

        await _json.UpdateAsync(_paths.AccountsFile, EmptyData, data =>
        {
            var updated = data.Accounts.Where(a => a.Key != key).ToList();
            return data with
            {
                Accounts = updated,
                CurrentKey = data.CurrentKey == key ? updated.FirstOrDefault()?.Key : data.CurrentKey,
            };
        }, ct);
    }

    private Task UpdateTokensAsync(Func<Dictionary<string, string>, Dictionary<string, string>?> change, CancellationToken ct) =>
        _json.UpdateAsync(_paths.TokensFile, new Dictionary<string, string>(), change, ct);

    private static AccountData EmptyData => new([], null);

    private async Task<AccountData> LoadAsync(CancellationToken ct) =>
        await _json.ReadAsync<AccountData>(_paths.AccountsFile, ct) ?? EmptyData;

    private async Task<Dictionary<string, string>> LoadTokensAsync(CancellationToken ct) =>
        await _json.ReadAsync<Dictionary<string, string>>(_paths.TokensFile, ct) ?? [];
}
