using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Brings a profile's played totals up to date, then reports them.
///
/// When the profile has a signed-in account, its history is refreshed if due, under the launch budget; whatever
/// came back, the stored totals are returned, so a refused or slow answer never costs the page its list of games.
/// </summary>
public sealed class ProfilePlayHistory(AccountStore accounts, PlayHistorySync sync, PlayHistoryStore store)
{
    /// <summary>
    /// The profile's played totals, keyed to the catalogue's game ids.
    /// </summary>
    public async Task<IReadOnlyDictionary<string, GamePlay>> GetAsync(string profileId, CancellationToken ct)
    {
        var signed = await accounts.ListAsync(ct);
        if (signed.FirstOrDefault(a => a.ProfileId == profileId) is { } account)
        {
            await NetworkBudget.RunAsync(NetworkBudget.Launch, ct, token => sync.RefreshIfDueAsync(account, token));
        }

        return await store.GetAsync(profileId, ct);
    }
}
