/*
 * Builds what a game's page shows about saves: a playthrough label, a save status line, whether
 * saves can be opened, and any notice. All of it comes from the saves overview and its owner,
 * while play stats are read directly from the stats store.
 */
namespace ZaldeTro.Core;

public record GamePageInfo(string? Playthrough, string? SaveLine, bool CanOpenSaves, string? Notice = null);

public sealed class GamePageData
{
    private GameStats stats;

    private SavesActions saves;

    public GamePageData(GameStats stats, SavesActions saves)
    {
        this.stats = stats;
        this.saves = saves;
    }

    public Task<GamePlay?> PlayAsync(Game game, CancellationToken ct) => stats.OfAsync(game.Id, ct);

    public async Task<GamePageInfo> LoadAsync(Game game, CancellationToken ct)
    {
        SavesOverview? overview = await saves.LoadAsync(game, ct);

        // With no overview, every text is null and saves cannot be opened.
        if (overview is null)
        {
            return new GamePageInfo(null, null, false);
        }

        // Only a group owner adds its title to the label; a solo owner adds nothing.
        SaveOwner? owner = (await saves.OwnerAsync(ct)).Owner;
        return new GamePageInfo(
            PlaythroughLine(owner is { IsGroup: true } ? owner.Title : null, overview.Current?.Name),
            SaveLineOf(overview),
            overview.Status.Context is not null,
            overview.Notice);
    }

    public Task AcknowledgeAsync(Game game, CancellationToken ct) => saves.AcknowledgeAsync(game, ct);

    /// <summary>
    /// For group "A + B" and name "Main" this gives "A + B: Main"; with no name, just "A + B".
    /// </summary>
    private static string? PlaythroughLine(string? group, string? name)
    {
        if (group is null)
        {
            return name;
        }

        return name is null ? group : group + ": " + name;
    }

    private static string? SaveLineOf(SavesOverview overview)
    {
        // With a context, a load error is held back and only the status problem shows; without
        // one, the error wins over the status problem.
        var problem = overview.Status.Context is null
            ? overview.Error ?? overview.Status.Problem
            : overview.Status.Problem;

        // Reached only when a context exists, because otherwise a non-null error would already be
        // the problem.
        if (problem is null && overview.Error is not null)
        {
            return "Saves could not be checked. They sync when the server is back.";
        }

        return problem;
    }
}
