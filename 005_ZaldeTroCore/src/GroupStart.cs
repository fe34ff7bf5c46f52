/*
 * Prepares a game to start for a group. It ensures a group owner exists for the chosen profiles,
 * then refuses games whose save locations are unknown or include registry entries.
 */
using System.Linq;

namespace ZaldeTro.Core;

public sealed class GroupStart
{
    public const string Unsafe = "This game's saves can't be switched safely, so it can't start for a group. Play it with one person.";
    private SaveGroups groups;
    private ILudusavi ludusavi;

    public GroupStart(SaveGroups groups, ILudusavi ludusavi)
    {
        this.groups = groups;
        this.ludusavi = ludusavi;
    }

    public async Task<ApiResult<GroupOwner>> PrepareAsync(Game game, IReadOnlyList<string> profileIds, CancellationToken ct)
    {
        var owner = await groups.EnsureAsync(profileIds, ct);
        // A failed owner lookup is passed through unchanged.
        if (owner.Value is null)
        {
            return owner;
        }

        var location = await ludusavi.FindAsync(game, ct);
        // A game that is not found also fails with Unsafe.
        return location is not null && !location.Paths.Any(IsRegistry) ? owner : ApiResult<GroupOwner>.Fail(Unsafe);
    }

    /// <summary>
    /// Any path starting with HKEY_, in any case, counts as a registry key.
    /// </summary>
    private static bool IsRegistry(string path) => path.StartsWith("HKEY_", StringComparison.OrdinalIgnoreCase);
}
