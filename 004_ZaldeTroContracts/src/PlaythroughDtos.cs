using System;
using System.Collections.Generic;

namespace ZaldeTro.Contracts;

/// <summary>One stored save revision of a playthrough.</summary>
public record PlaythroughVersion(int Revision, long Size, string Device, DateTimeOffset CreatedAt, string Sha256, string? ContentHash = null);

/// <summary>One playthrough -- a named series of revisions within a game.</summary>
public record PlaythroughInfo(
    Guid Id, string GameId, string Name,
    DateTimeOffset CreatedAt, DateTimeOffset UpdatedAt, bool IsCurrent,
    long PlayedSeconds, DateTimeOffset? LastPlayed,
    int PlayRevision, PlaythroughVersion Latest,
    Guid? BranchedFromId = null, int? BranchedFromRevision = null);

/// <summary>A game's playthroughs. <paramref name="CurrentId"/> is always non-null once a game has at
/// least one playthrough (there's always a current one -- "Main" for a game nobody's named playthroughs
/// for); see <see cref="IPlaythroughClient.GetAsync"/>.</summary>
public record GamePlaythroughs(string GameId, Guid? CurrentId, IReadOnlyList<PlaythroughInfo> Playthroughs);

/// <summary><paramref name="Name"/> defaults to "Playthrough N" when empty/whitespace/not sent; the
/// server uniquifies it against the game's existing names. <paramref name="Select"/> makes the new
/// playthrough current; if the game has no current playthrough, the new one always becomes
/// it regardless.</summary>
public record CreatePlaythroughRequest(string? Name, bool Select);

/// <summary>Renames the current playthrough.</summary>
public record RenamePlaythroughRequest(string Name);

/// <summary>Makes another playthrough current. No-op if it already is.</summary>
public record SelectPlaythroughRequest(Guid PlaythroughId);

/// <summary>Copies a household member's playthrough into the caller's own under <paramref name="Name"/>.</summary>
public record CopyPlaythroughRequest(string Name);
