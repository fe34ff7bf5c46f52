// Stand-in for the hub server's outside sign-in (shared/HUB.md §1.8), not the real one: instead of sending the
// browser on to Microsoft, Google or Apple, the stand-in serves a small sign-in page of its own where an email is
// typed, then redirects to the client's loopback address with a one-time code. The code is traded for a
// session only with the PKCE verifier whose S256 challenge was sent at the start.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using ZaldeTro.Contracts;

namespace ZaldeTro.Hub;

public sealed class OAuthFlow(State state)
{
    private const string PagePath = "/oauth/sign-in";
    private static readonly TimeSpan RequestLife = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan CodeLife = TimeSpan.FromMinutes(5);

    private sealed record Pending(string RedirectUri, string Challenge, string State, DateTimeOffset At);
    private sealed record Grant(Pending Request, string Identity, DateTimeOffset At);

    private readonly Lock gate = new();
    private readonly Dictionary<string, Pending> requests = [];
    private readonly Dictionary<string, Grant> codes = [];

    public OauthAuthorizeResponse Authorize(OauthAuthorizeRequest request, string baseUrl)
    {
        if (!state.Config.Oauth.Enabled)
            throw new HubError(403, "OAuth login is not available on this server.");
        if (!IsLoopbackCallback(request.RedirectUri) && request.RedirectUri != HubProtocol.AppRedirectUri)
            throw new HubError(400, $"The redirect address must be http://127.0.0.1:<port>{HubProtocol.LoopbackCallbackPath}.");
        if (string.IsNullOrWhiteSpace(request.CodeChallenge) || string.IsNullOrWhiteSpace(request.State))
            throw new HubError(400, "Send a PKCE code challenge (S256) and a state.");
        var id = Tokens.New(18);
        lock (gate)
        {
            Expire();
            requests[id] = new Pending(request.RedirectUri, request.CodeChallenge, request.State, DateTimeOffset.UtcNow);
        }
        return new OauthAuthorizeResponse($"{baseUrl}{PagePath}?request={id}");
    }

    /// <summary>The sign-in page: a form asking for an email; once one is given, the redirect back with a code.</summary>
    public IResult Page(string? request, string? email, string? cancel)
    {
        Pending pending;
        lock (gate)
        {
            Expire();
            if (request is null || !requests.TryGetValue(request, out pending!))
                return Html(HttpStatusCode.BadRequest, "<h2>This sign-in link has expired</h2><p>Start signing in again from the console.</p>");
            if (cancel is not null)
            {
                requests.Remove(request);
                return Results.Redirect(Back(pending, $"error=access_denied&state={Uri.EscapeDataString(pending.State)}"));
            }
            if (!string.IsNullOrWhiteSpace(email))
            {
                requests.Remove(request);
                var code = Tokens.New(24);
                codes[code] = new Grant(pending, email.Trim().ToLowerInvariant(), DateTimeOffset.UtcNow);
                return Results.Redirect(Back(pending, $"code={code}&state={Uri.EscapeDataString(pending.State)}"));
            }
        }
        var id = WebUtility.HtmlEncode(request);
        return Html(HttpStatusCode.OK,
            $"<h2>Sign in</h2><p>This is the hub stand-in's own sign-in page; any email you type is the outside account.</p>" +
            $"<form method=\"get\" action=\"{PagePath}\"><input type=\"hidden\" name=\"request\" value=\"{id}\">" +
            "<p><input type=\"email\" name=\"email\" placeholder=\"you@example.org\" required autofocus></p>" +
            $"<p><button type=\"submit\">Sign in</button> <a href=\"{PagePath}?request={id}&amp;cancel=1\">Cancel</a></p></form>");
    }

    /// <summary>
    /// Trades the address the browser came back to for the identity it signed in as: the code must be fresh and
    /// unused, the address and state the ones of the request, and the verifier the one behind its S256 challenge.
    /// </summary>
    public string Exchange(string? url, string? verifier, string? sentState)
    {
        if (!Uri.TryCreate(url, UriKind.Absolute, out var back))
            throw new HubError(400, "The sign-in answer is not a web address.");
        var query = QueryHelpers.ParseQuery(back.Query);
        if (query.ContainsKey("error"))
            throw new HubError(401, "The sign-in was refused.");
        Grant? grant;
        lock (gate)
        {
            Expire();
            if (!codes.Remove(query["code"].ToString(), out grant))   // one use only, right or wrong
                throw new HubError(401, "This sign-in has expired or was already used. Try again.");
        }
        if (!string.Equals(back.GetLeftPart(UriPartial.Path), grant.Request.RedirectUri, StringComparison.OrdinalIgnoreCase))
            throw new HubError(400, "The sign-in came back to a different address than it was asked for.");
        if (query["state"].ToString() != grant.Request.State || (sentState is not null && sentState != grant.Request.State))
            throw new HubError(400, "The sign-in answer does not belong to this request.");
        if (string.IsNullOrEmpty(verifier) ||
            Tokens.Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))) != grant.Request.Challenge)
            throw new HubError(400, "The PKCE code verifier does not match the challenge.");
        return grant.Identity;
    }

    private static bool IsLoopbackCallback(string? address) =>
        Uri.TryCreate(address, UriKind.Absolute, out var uri) && uri.Scheme == Uri.UriSchemeHttp && uri.IsLoopback &&
        uri.AbsolutePath == HubProtocol.LoopbackCallbackPath && uri.Query.Length == 0;

    private static string Back(Pending pending, string query) =>
        pending.RedirectUri + (pending.RedirectUri.Contains('?') ? '&' : '?') + query;

    private void Expire()
    {
        var now = DateTimeOffset.UtcNow;
        foreach (var old in requests.Where(r => now - r.Value.At > RequestLife).Select(r => r.Key).ToList()) requests.Remove(old);
        foreach (var old in codes.Where(c => now - c.Value.At > CodeLife).Select(c => c.Key).ToList()) codes.Remove(old);
    }

    private static IResult Html(HttpStatusCode status, string body) => Results.Content(
        "<!doctype html><meta charset=\"utf-8\"><title>Hub stand-in sign-in</title>" +
        "<body style=\"font-family:sans-serif;max-width:30em;margin:10vh auto\">" + body + "</body>",
        "text/html; charset=utf-8", Encoding.UTF8, (int)status);
}

public static class OAuthRoutes
{
    public static void MapOAuth(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder signedIn)
    {
        app.MapGet("/oauth/sign-in", (string? request, string? email, string? cancel, OAuthFlow oauth) => oauth.Page(request, email, cancel));

        api.MapPost("/oauth/authorize", (OauthAuthorizeRequest request, HttpRequest http, OAuthFlow oauth) =>
            oauth.Authorize(request, Http.BaseOf(http)));
        api.MapPost("/oauth/callback", (OauthCallbackRequest request, OAuthFlow oauth, State state) =>
        {
            if (!state.Config.Oauth.Enabled)
                throw new HubError(403, "OAuth login is not available on this server.");
            return state.SignInOutside(oauth.Exchange(request.Url, request.CodeVerifier, request.State), request.DeviceName);
        });
        signedIn.MapPost("/oauth/link", (OauthLinkRequest request, HttpContext http, OAuthFlow oauth, State state) =>
            state.Link(http.Me(), oauth.Exchange(request.Url, request.CodeVerifier, request.State)));
        signedIn.MapPost("/oauth/unlink", (HttpContext http, State state) => state.Unlink(http.Me()));
    }
}
