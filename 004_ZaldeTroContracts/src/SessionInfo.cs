namespace ZaldeTro.Contracts;

/// <summary>A user's own session, from the account security page.</summary>
public record SessionInfo(Guid Id, string DeviceName, DateTimeOffset CreatedAt, DateTimeOffset LastSeenAt, bool Current);

/// <summary>Renames one of the caller's sessions.</summary>
public record SessionRenameRequest(string DeviceName);
