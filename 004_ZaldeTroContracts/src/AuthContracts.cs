/*
 * Immutable positional records carry the data for login, token validation, logout, password change
 * and a two-step OAuth authorize-then-callback exchange; they hold no logic, so all behaviour
 * lives in the code that builds or reads them.
 */
using System;


namespace ZaldeTro.Contracts
{
    public record LoginRequest(string Email, string Password, string DeviceName);

    public record LoginResponse(string AccessToken,
                                Guid UserId,
                                string UserEmail,
                                string Name,
                                bool IsAdmin,
                                bool ShouldChangePassword);

    public record ValidateTokenResponse(bool AuthStatus);

    public record LogoutResponse(bool Successful,
                                 string RedirectUri);

    public record ChangePasswordRequest(string Password,
                                        string NewPassword,
                                        bool InvalidateSessions);



public record OauthAuthorizeRequest(string RedirectUri,
                                        string CodeChallenge,
                                        string State);

    public record OauthAuthorizeResponse(string Url);

    /// <summary>
    /// State is the only optional member and defaults to null, so callers may omit it; records
    /// compare by value, so requests with equal fields are equal.
    /// </summary>
    public record OauthCallbackRequest(string Url,
                                       string CodeVerifier,
                                       string DeviceName,
                                       string? State = null);

}
