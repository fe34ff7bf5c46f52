namespace ZaldeTro.Core;

/// <summary>
/// Moves the offline queue's zips between folders and keeps each sync state's references
/// pointing at where they now are: a queue zip keeps its registered hash while it waits,
/// so moving the folder without this would orphan the block for good.
/// </summary>
public sealed class QueueRelocator(ProfileChoices profiles, SyncStateStore store, SaveGroups groups)
{
    /// <summary>
    /// Records that every queue folder now lives under <paramref name="to"/> instead of
    /// <paramref name="from"/>. Callers move the contents first; a record whose file did
    /// not arrive keeps naming its old place.
    /// </summary>
    public async Task MoveAsync(LocationLayout from, LocationLayout to, CancellationToken ct)
    {
        foreach (var choice in await profiles.ListAsync(ct))
        {
            await store.UpdateAsync(choice.ProfileId,
                state => Repoint(state, from.QueueRoot, to.QueueRoot), ct);
        }

        foreach (var owner in await groups.ListAsync(ct))
        {
            await store.UpdateAsync(owner.Id,
                state => Repoint(state, from.QueueRoot, to.QueueRoot), ct);
        }
    }

    // Records only move when the destination really holds the zip. A failed move leaves
    // every record naming its old place, so nothing is left pointing at a file that isn't
    // there.
    private static void Repoint(SyncState state, string from, string to)
    {
        var prefix = Path.TrimEndingDirectorySeparator(from) + Path.DirectorySeparatorChar;
        for (var i = 0; i < state.Uploads.Count; i++)
        {
            var path = state.Uploads[i].ZipPath;
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var moved = Path.Combine(to, path[prefix.Length..]);
            if (File.Exists(moved))
            {
                state.Uploads[i] = state.Uploads[i] with { ZipPath = moved };
            }
        }
    }
}
