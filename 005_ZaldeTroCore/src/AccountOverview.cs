using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// One account in an overview: what the server calls the account, and what the
/// server offers.
/// </summary>
/// <param name="Me">The server's own record of the account: its name, its email, whether it is an admin. Null when the call failed.</param>
/// <param name="Features">Switches and caps.</param>
/// <param name="Error">Why the account could not be asked, for the card to show. Null on success.</param>
public record AccountOverview(UserDto? Me, ServerFeatures Features, string? Error);
