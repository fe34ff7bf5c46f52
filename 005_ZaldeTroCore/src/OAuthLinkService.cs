using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Links a person's existing account to a Microsoft, Google or Apple sign-in:
/// does the OAuth flow, then hands the server the answer along with the person's Hub
/// token so it knows which account to link.</summary>
public sealed class OAuthLinkService
{
    /// <summary>What linking reports when OAuth fails or the person backs out without
    /// a reason of its own.</summary>
    public const string Cancelled = "Linking was cancelled.";

    public OAuthLinkService(OAuthService oauth, AccountApi api)
    {
        Oauth = oauth;
        Accounts = api;
    }

    private OAuthService Oauth { get; }
    private AccountApi Accounts { get; }

    /// <summary>Runs the whole link: asks the server where the login page is, opens it
    /// in the browser, waits for the answer to come back, then hands that answer to the
    /// server along with the person's Hub token. Gives back the account the sign-in was
    /// linked to, or a reason.</summary>
    public async Task<ApiResult<UserDto>> LinkAsync(Account account, CancellationToken ct)
    {
        ApiResult<OauthGrant> grant = await Oauth.AuthorizeAsync(account.ServerUrl, ct);
        if (grant.Value is not { } done)
            return ApiResult<UserDto>.Fail(grant.Error ?? Cancelled, 0);

        OauthLinkRequest request = new(done.Returned.ToString(), done.Verifier, done.State);
        return await Accounts.PostAsync<UserDto>(account, "/api/oauth/link", request, ct);
    }
}
