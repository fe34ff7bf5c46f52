/*
 * A launch's owner is the group if set; with no players listed, only the profile gets credited.
 */
namespace ZaldeTro.Core;

public record GameLaunch(Game Game, string ProfileId, string? GroupId = null,
    IReadOnlyList<string>? Players = null)
{
    public string OwnerId => GroupId ?? ProfileId;
    public IReadOnlyList<string> Everyone =>
        Players is { Count: > 0 } ? Players : [ProfileId];
}
