namespace ZaldeTro.Contracts;

/// <summary>Body of <c>GET /api/household</c>: every member of the household.</summary>
public record Household(IReadOnlyList<HouseholdUser> Users);

/// <summary>One household member, with the verifier this device checks their PIN against offline.</summary>
public record HouseholdUser(Guid Id, string Name, bool HasPin, PinVerifier? Pin, IReadOnlyList<HouseholdPlaythrough> Playthroughs);

/// <summary>One playthrough of a household member, hidden ones included, with its head version.</summary>
public record HouseholdPlaythrough(
    Guid Id, string GameId, string Name, bool IsCurrent, bool Hidden,
    long PlayedSeconds, DateTimeOffset? LastPlayed, PlaythroughVersion? Latest);
