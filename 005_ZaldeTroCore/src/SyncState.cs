/*
 * Records describe a local save's version, pending uploads, branch notices and unsent play time,
 * and SyncState gathers them in keyed dictionaries and lists. LocalSave and PendingUpload build
 * their SyncedVersion from a revision plus a content hash.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public record LocalSave(string GameId, Guid PlaythroughId, SyncedVersion Version)
{
    /// <summary>
    /// Wraps revision and contentHash into the nested SyncedVersion.
    /// </summary>
    public static LocalSave Of(string gameId, Guid playthroughId, int revision, string contentHash)
        => new(gameId, playthroughId, new SyncedVersion(revision, contentHash));
}

public record CurrentPlaythrough(Guid Id, string Name);

/// <summary>
/// BaseContentHash and BranchId default to null, so callers can leave them out.
/// </summary>
public record PendingUpload(string GameId, Guid? PlaythroughId, string PlaythroughName,
    int BaseRevision, string ZipPath, string Sha256, string ContentHash,
    DateTimeOffset At, string? BaseContentHash = null, Guid? BranchId = null)
{
    /// <summary>
    /// The playthroughId argument is used instead of PlaythroughId, which may be null; GameId and
    /// ContentHash come from this upload.
    /// </summary>
    public LocalSave SavedAs(Guid playthroughId, int revision)
        => LocalSave.Of(GameId, playthroughId, revision, ContentHash);
}

public record BranchNotice(Guid FromId, string FromName, Guid BranchId, string BranchName,
    DateTimeOffset At);

public record PendingPlay(string GameId, Guid PlaythroughId, long Seconds,
    DateTimeOffset LastPlayed);

public record PendingHistory(string GameId, long Seconds, DateTimeOffset LastPlayed);

/// <summary>
/// Every collection starts empty, and public setters let a whole collection be replaced.
/// </summary>
public sealed class SyncState
{
    public Dictionary<string, SyncedVersion> Versions { get; set; } = [];
    public Dictionary<string, CurrentPlaythrough> Current { get; set; } = [];
    public Dictionary<string, GamePlaythroughs> Known { get; set; } = [];
    public Dictionary<string, Guid> LocalOwner { get; set; } = [];
    public Dictionary<string, BranchNotice> BranchNotices { get; set; } = [];
    public List<PendingUpload> Uploads { get; set; } = [];
    public List<PendingPlay> Plays { get; set; } = [];
    public List<PendingHistory> History { get; set; } = [];
    public List<string> UnsyncedToTell { get; set; } = [];
    public List<string> UnsyncedTold { get; set; } = [];
}
