namespace ZaldeTro.Core;

/// <summary>
/// What a person sees under a game's Play button: not the internal states, but what the next
/// launch will do. Offline and not signed in are not errors, they are the same thing said
/// honestly.
/// </summary>
public sealed class SaveStatusService
{
    private readonly SaveContextResolver _resolver;
    private readonly SyncStateStore _store;
    private readonly AccountStore _accounts;

    public SaveStatusService(SaveContextResolver resolver, SyncStateStore store, AccountStore accounts)
    {
        _resolver = resolver;
        _store = store;
        _accounts = accounts;
    }

    public Task<Account?> AccountOfAsync(string profileId, CancellationToken ct) =>
        _resolver.AccountOfAsync(profileId, ct);

    public async Task<SaveStatusInfo> GetAsync(string profileId, Game game, CancellationToken ct)
    {
        var resolution = await _resolver.ResolveAsync(profileId, game, ct);
        if (resolution.Context is null)
            return new SaveStatusInfo(
                resolution.Availability == SaveAvailability.NoAccount ? SaveStatus.LocalOnly : SaveStatus.NotSetUp,
                null);

        var state = await _store.GetAsync(profileId, ct);
        var waiting = state.Uploads.Any(u => u.GameId == game.Id);
        var token = await _accounts.GetTokenAsync(resolution.Context.Account.Key, ct);
        if (token is null)
            return new SaveStatusInfo(waiting ? SaveStatus.WaitingForSignIn : SaveStatus.NotSignedIn, resolution.Context);
        return new SaveStatusInfo(waiting ? SaveStatus.WaitingToSync : SaveStatus.Synced, resolution.Context);
    }
}
