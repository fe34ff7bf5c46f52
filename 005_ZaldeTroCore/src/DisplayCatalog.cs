namespace ZaldeTro.Core;

public sealed class DisplayCatalog
{
    private readonly IDevicePlatform platform;
    private readonly SettingsStore settings;

    public DisplayCatalog(IDevicePlatform platform, SettingsStore settings)
    {
        this.platform = platform;
        this.settings = settings;
    }

    public async Task<IReadOnlyList<DisplayChoice>> ListAsync(CancellationToken ct)
    {
        var connected = platform.Displays();
        var saved = await settings.LoadAsync(ct);
        var known = Remember(saved.KnownDisplays, connected);

        // A settings file that will not hold still is no reason to refuse to
        // list: the list itself is the same either way, so a failure to write
        // just means this display is not remembered yet.
        if (!known.SequenceEqual(saved.KnownDisplays))
        {
            await TryRememberAsync(connected, ct);
        }

        var seen = connected.Select(
            d => Named(new DisplayChoice(
                d.Id, d.Name, d.Name, "", Detail(d), d.X, d.Y), saved));
        var remembered = known
            .Where(k => connected.All(d => d.Id != k.Id))
            .Select(k => Named(new DisplayChoice(
                k.Id, k.Name, k.Name, "", k.Size + ", offline", 0, 0, false), saved));

        var shown = seen.Concat(remembered).ToList();
        return new EquatableList<DisplayChoice>(shown.Select(s => s with { Name = Numbered(s, shown) }));
    }

    // Remembering a display is a convenience, never a reason to refuse to list
    // the displays: a locked or read-only settings file must not take the
    // display picker down with it. The display goes unremembered for now and
    // is offered again on the next attempt that can write.
    private async Task TryRememberAsync(
        IReadOnlyList<LocalDisplay> connected, CancellationToken ct)
    {
        try
        {
            await settings.UpdateAsync(
                s => s with { KnownDisplays = Remember(s.KnownDisplays, connected) }, ct);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return;
        }
    }

    // Forgetting a connected display would be undone by the next listing, so
    // that is refused: switch the display off first, then forget it.
    // Returns false when the display is connected.
    public async Task<bool> ForgetAsync(string id, CancellationToken ct)
    {
        if (platform.Displays().Any(d => d.Id == id))
        {
            return false;
        }
        await settings.UpdateAsync(s => s with
        {
            KnownDisplays = new EquatableList<KnownDisplay>(
                s.KnownDisplays.Where(k => k.Id != id).ToList()),
            DisplayNames = s.DisplayNames.Where(n => n.Key != id)
                .ToDictionary(n => n.Key, n => n.Value),
            DisplayTelevisions = s.DisplayTelevisions.Where(t => t.Key != id)
                .ToDictionary(t => t.Key, t => t.Value),
            CartridgeDisplay = s.CartridgeDisplay == id ? null : s.CartridgeDisplay,
        }, ct);
        return true;
    }

    // Everything that has been connected before, taken from this listing but
    // never shrunk by it: a display that left the desktop stays until it is
    // forgotten by name.
    private static IReadOnlyList<KnownDisplay> Remember(
        IReadOnlyList<KnownDisplay> known, IReadOnlyList<LocalDisplay> connected)
    {
        return new EquatableList<KnownDisplay>(known.Where(k => connected.All(d => d.Id != k.Id))
            .Concat(connected.Select(d => new KnownDisplay(d.Id, d.Name, d.Size)))
            .OrderBy(k => k.Id, StringComparer.Ordinal));
    }

    // A name the user gave a display stands in for the name it reports;
    // the reported name is kept as the real one.
    private static DisplayChoice Named(DisplayChoice choice, AppSettings saved)
    {
        var name = saved.DisplayNames.GetValueOrDefault(choice.Id) ?? "";
        return choice with { Name = name.Length > 0 ? name : choice.Real, Custom = name };
    }

    private static string Detail(LocalDisplay display)
    {
        return display.Size
            + (display.X == 0 && display.Y == 0 ? ", main display" : "");
    }

    // Displays that share a name would be choices that cannot be told one
    // from the other, so identical names are numbered in the order they are
    // listed.
    private static string Numbered(
        DisplayChoice choice, List<DisplayChoice> shown)
    {
        var same = shown.Where(s => s.Name == choice.Name).ToList();
        return same.Count == 1
            ? choice.Name
            : choice.Name + " (" + (same.FindIndex(s => s.Id == choice.Id) + 1) + ")";
    }
}

public record DisplayChoice(
    string Id, string Name, string Real, string Custom, string Detail,
    int X, int Y, bool Online = true)
{
    public string Label => Online ? Name : Name + " (offline)";
}

public record KnownDisplay(string Id, string Name, string Size);
