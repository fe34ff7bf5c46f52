using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The offline queue's copies of packed saves: moved out of the staging folder as they
/// wait, and stored into the version store only once the hub has accepted one as a version.
/// </summary>
public sealed class QueuedZips(DataLocation location, VersionStore versions, IClock clock)
{
    /// <summary>Keeps <paramref name="item"/>'s zip in the profile's queue folder.</summary>
    public async Task<PendingUpload> AddAsync(string profileId, PendingUpload item, CancellationToken ct)
    {
        var active = await location.ActiveAsync(ct);
        var folder = active.QueueFolder(profileId);
        Directory.CreateDirectory(folder);
        var kept = item with { ZipPath = Path.Combine(folder, Guid.NewGuid().ToString("N") + ".zip"), At = clock.UtcNow };
        File.Move(item.ZipPath, kept.ZipPath);
        return kept;
    }

    /// <summary>
    /// Removes the zip once <paramref name="result"/> says it is finished with. Becoming a
    /// version is what admits it to the store; an ordinary accept is not proof enough.
    /// </summary>
    public async Task DoneAsync(PendingUpload item, SendResult? result, CancellationToken ct)
    {
        if (result is { BecameVersion: true, PlaythroughId: { } playthroughId }
            && result.Revision > 0)
        {
            await versions.StoreAsync(new VersionKey(playthroughId, result.Revision, item.Sha256),
                item.ZipPath, ct);
        }

        File.Delete(item.ZipPath);
    }
}
