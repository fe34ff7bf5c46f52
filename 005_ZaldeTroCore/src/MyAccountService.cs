using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Reads and edits the signed-in person's own account - their details, which
/// server features are switched on, their sessions, their password.</summary>
public sealed class MyAccountService
{
    private AccountApi Accounts { get; }
    private HubApi Hub { get; }

    public MyAccountService(AccountApi api, HubApi hub)
    {
        Accounts = api;
        Hub = hub;
    }

    /// <summary>Which server features are switched on.</summary>
    public Task<ApiResult<ServerFeatures>> FeaturesAsync(Account account, CancellationToken ct)
        => Hub.GetAsync<ServerFeatures>(account.ServerUrl + "/api/server/features", null, null, ct);

    /// <summary>Everything the My Account page starts with - who this person is on the
    /// server and which features are switched on - in one read.</summary>
    public async Task<AccountOverview> OverviewAsync(Account account, CancellationToken ct)
    {
        ApiResult<UserDto> me = await MeAsync(account, ct);
        ApiResult<ServerFeatures> features = await FeaturesAsync(account, ct);
        return new AccountOverview(me.Value, features.Value, me.Error ?? features.Error);
    }

    /// <summary>The signed-in person, as the server sees them.</summary>
    public Task<ApiResult<UserDto>> MeAsync(Account account, CancellationToken ct)
        => Accounts.GetAsync<UserDto>(account, "/api/users/me", ct);

    /// <summary>The sessions this person has on this home server.</summary>
    public Task<ApiResult<List<SessionInfo>>> SessionsAsync(Account account, CancellationToken ct)
        => Accounts.GetAsync<List<SessionInfo>>(account, "/api/sessions", ct);

    /// <summary>Ends one session on the server.</summary>
    public Task<ApiResult<bool>> EndSessionAsync(Account account, Guid sessionId, CancellationToken ct)
        => Accounts.DeleteAsync<bool>(account, HubProtocol.SessionRoute(sessionId), ct);

    /// <summary>Changes this person's password.</summary>
    public async Task<ApiResult<bool>> ChangePasswordAsync(Account account, ChangePasswordRequest request, CancellationToken ct)
        => (await Accounts.PostAsync<UserDto>(account, "/api/auth/change-password", request, ct)).AsOk();

    /// <summary>Breaks the link between this person's account and the outside sign-in
    /// they were using.</summary>
    public Task<ApiResult<UserDto>> UnlinkOauthAsync(Account account, CancellationToken ct)
        => Accounts.PostAsync<UserDto>(account, "/api/oauth/unlink", null, ct);
}
