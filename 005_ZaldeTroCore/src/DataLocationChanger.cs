namespace ZaldeTro.Core;

// Moves the saves to another folder. Each source is copied into the new place before its queue is moved, and the setting is only changed once every source has gone through.
public sealed class DataLocationChanger(DataLocation location, LocationCopier copier, QueueRelocator queue, SettingsStore settings)
{
    public const string Unreachable = "That folder cannot be reached. Choose another one, or try again when it is back.";
    public const string Nested = "Choose a folder that is not inside the current saves folder, and does not contain it.";

    // Moves the saves into the given folder, or into the default folder for null. A folder that is nested inside a source, or contains one, is refused.
    public async Task<LocationChange> ChangeAsync(string? folder, CancellationToken ct)
    {
        var state = await location.StateAsync(ct);
        var root = folder is null ? state.Default.Root : FullPath(folder);
        if (root is null)
        {
            return LocationChange.Fail(Unreachable);
        }

        var target = new LocationLayout(root, state.Default.DeviceId);
        var sources = state.Readable.Where(l => !Same(l.Root, root)).ToList();
        if (sources.Any(s => Overlaps(s.Root, root)))
        {
            return LocationChange.Fail(Nested);
        }

        if (!await location.ReachableAsync(root, ct))
        {
            return LocationChange.Fail(Unreachable);
        }

        var files = 0;
        foreach (var source in sources)
        {
            var copied = await copier.CopyAsync(source, target, ct);
            if (copied.Error is { } error)
            {
                return LocationChange.Fail(error);
            }
            files += copied.Files;
            await queue.MoveAsync(source, target, ct);
        }

        // The default folder is saved as nothing rather than as its own path, so that the setting does not quietly stop following the default if it moves.
        await settings.UpdateAsync(s => s with { SavesLocation = Same(root, state.Default.Root) ? null : root }, ct);
        return new(null, files, [.. sources.Select(s => s.Root)]);
    }

    // The path in full. null for one that is not a path at all.
    private static string? FullPath(string folder)
    {
        try
        {
            return Path.GetFullPath(folder);
        }
        catch (Exception e) when (e is ArgumentException or NotSupportedException or IOException)
        {
            return null;
        }
    }

    // The same folder, ignoring a trailing separator and the case of the letters.
    private static bool Same(string? a, string? b) => string.Equals(
        Path.TrimEndingDirectorySeparator(a), Path.TrimEndingDirectorySeparator(b), StringComparison.OrdinalIgnoreCase);

    // Either of them is the other folder or inside it.
    private static bool Overlaps(string? a, string? b) => AppFiles.IsBelow(b, a) || AppFiles.IsBelow(a, b);
}
