/*
 * A URL with its code verifier; State defaults to null.
 */
namespace ZaldeTro.Contracts;

public record OauthLinkRequest(string Url, string CodeVerifier, string? State = null);
