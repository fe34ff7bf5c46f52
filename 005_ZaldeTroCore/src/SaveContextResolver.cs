using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Finds the account and save location for a profile + game, so the UI can tell
/// "go sign in", "I'm setting this up" and "ready" apart — and so the
/// expensive lookups can be made once per page and reused for every game's tile.
/// </summary>
public sealed class SaveContextResolver(
    AccountStore accounts,
    ILudusavi ludusavi,
    HouseholdCache household,
    SaveGroups groups)
{
    /// <summary>One profile's save situation for one game — account, save location, or why not.</summary>
    public async Task<SaveResolution> ResolveAsync(string profileId, Game game, CancellationToken ct)
    {
        var account = await AccountOfAsync(profileId, ct);
        if (account is null)
        {
            return new SaveResolution(SaveAvailability.NoAccount, null);
        }

        var save = await ludusavi.FindAsync(game, ct);
        return save is null
            ? new SaveResolution(SaveAvailability.NotSetUp, null)
            : new SaveResolution(SaveAvailability.Ready, new SaveContext(account, game, save));
    }

    /// <summary>The one live login for a profile — first in the table, else the last one seen on the network.</summary>
    public async Task<Account?> AccountOfAsync(string profileId, CancellationToken ct)
    {
        if (GroupIds.Is(profileId))
        {
            var owner = await groups.FindAsync(profileId, ct);
            return owner is null ? null : await groups.AccountAsync(owner, ct);
        }

        var live = (await accounts.ListAsync(ct)).FirstOrDefault(a => a.ProfileId == profileId);
        return live ?? (await household.FindByProfileAsync(profileId, ct))?.AsAccount();
    }
}
