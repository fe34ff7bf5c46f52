namespace ZaldeTro.Contracts;

/// <summary>
/// The player's report of a play session just ended: the seconds it added, the moment it ran until, and the
/// last settled revision the tally was read from.
/// </summary>
public record PlaythroughPlayUpdate(long AddSeconds, DateTimeOffset LastPlayed, int BaseRevision);
