using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Carries out the login started on the sign-in screen by having the person
/// sign in with Microsoft, Google or Apple in their own browser - no typed password.
/// Returns the same answer password sign-in gives, so the screens after it do not
/// care which way the person got in.</summary>
public sealed class OAuthService
{
    private static readonly TimeSpan WaitTime = TimeSpan.FromMinutes(3);

    public OAuthService(HubApi api, IBrowserOpener browser, AppChannel channel)
    {
        Api = api;
        Browser = browser;
        Channel = channel;
    }

    private HubApi Api { get; }
    private IBrowserOpener Browser { get; }
    private AppChannel Channel { get; }

    /// <summary>Runs the whole login: the OAuth flow, then a token for the person the
    /// server says it verified.</summary>
    public async Task<ApiResult<LoginResponse>> LoginAsync(string serverUrl, CancellationToken ct)
    {
        ApiResult<OauthGrant> grant = await AuthorizeAsync(serverUrl, ct);
        if (grant.Value is not { } done)
            return ApiResult<LoginResponse>.Fail(grant.Error ?? "Sign-in was cancelled.", 0);

        OauthCallbackRequest request = new(done.Returned.ToString(), done.Verifier, DeviceName.For(Channel), done.State);
        return await Api.PostAsync<LoginResponse>(serverUrl + "/api/oauth/callback", request, null, ct);
    }

    /// <summary>Runs the OAuth flow up to the point of getting a token: opens the
    /// person's browser at the server's login page, waits for them to come back, and
    /// returns the address the browser was sent to with the key to trade it for a token.
    /// Hands the server's own answer back when OAuth is not set up there. Used by login
    /// here and by linking a sign-in to an account that already exists.</summary>
    public async Task<ApiResult<OauthGrant>> AuthorizeAsync(string serverUrl, CancellationToken ct)
    {
        string verifier = Pkce.NewVerifier();
        string state = Pkce.NewState();
        using LoopbackCallback callback = LoopbackCallback.Start();

        OauthAuthorizeRequest request = new(callback.RedirectUri, Pkce.Challenge(verifier), state);
        ApiResult<OauthAuthorizeResponse> authorize =
            await Api.PostAsync<OauthAuthorizeResponse>(serverUrl + "/api/oauth/authorize", request, null, ct);
        if (!authorize.IsOk || authorize.Value is null)
            return ApiResult<OauthGrant>.Fail(authorize.Error ?? "OAuth login is not available on this server.", 0);

        Browser.Open(authorize.Value.Url);
        Uri? returned = await callback.WaitAsync(WaitTime, ct);
        string? problem = Check(returned, state);
        return problem is not null || returned is null
            ? ApiResult<OauthGrant>.Fail(problem ?? "Sign-in was cancelled.", 0)
            : ApiResult<OauthGrant>.Ok(new OauthGrant(returned, verifier, state));
    }

    // Why the browser came back without a token, or nothing if it is fine.
    private static string? Check(Uri? returned, string state)
    {
        if (returned is null)
            return "Sign-in was cancelled or took too long. Try again.";

        // The query string the browser came back with must carry no error and be for
        // this very request.
        var query = System.Web.HttpUtility.ParseQueryString(returned.Query);
        if (query["error"] is not null)
            return "The sign-in was refused. Try again.";
        if (query["state"] != state)
            return "The sign-in answer did not match this request. Try again.";
        return null;
    }
}
