/*
 * Request and response records exchanged with the server for sign-up, discovery and ping.
 */
namespace ZaldeTro.Contracts;

public record AdminSignUpRequest(string Email, string Name, string Password);

/// <summary>Enough to locate a server.</summary>
public record WellKnownApi(string Endpoint);

public record WellKnownInfo(WellKnownApi Api);

public record PingResponse(string Res);
