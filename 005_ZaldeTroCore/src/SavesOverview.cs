using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// What the Saves screen shows for one game folder: the playthroughs, which one is current, and
/// the standing the folder has.
///
/// <see cref="Playthroughs"/> is null while there is nothing to list: no profile yet, a folder
/// that cannot be used, or no listing from the server.
/// </summary>
public record SavesOverview(
    SaveStatusInfo Status,
    GamePlaythroughs? Playthroughs,
    string? Error,
    string? Notice = null)
{
    /// <summary>The playthrough the listing marks as current, if any.</summary>
    public PlaythroughInfo? Current
        => Playthroughs?.Playthroughs.FirstOrDefault(p => p.Id == Playthroughs.CurrentId);
}
