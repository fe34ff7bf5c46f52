namespace ZaldeTro.Core;

/// <summary>What a finished OAuth flow hands back: the address the browser returned to,
/// and the verifier and state that belong to that request.</summary>
public record OauthGrant(Uri Returned, string Verifier, string State);
