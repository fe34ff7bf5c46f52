namespace ZaldeTro.Core;

/// <summary>
/// One launch of a game: when it started, when it ended and how long it ran.
/// </summary>
public record GameSession(string GameId, DateTimeOffset Start, DateTimeOffset End, TimeSpan Duration);

public record LaunchResult(GameSession? Session, string? Error);
