using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The work behind Copy <c>from</c>: whose saves can be copied for this game, and the copy
/// that carries one across.
///
/// The screen stays thin; the rules live here. <see cref="PlaythroughsOf"/> needs neither a
/// screen nor a server, which is why it is the piece a test reaches.
/// </summary>
public sealed class CopyActions
{
    private readonly CopySources sources;
    private readonly PlaythroughCopyService copier;
    private readonly SaveStatusService status;
    private readonly SaveOwners owners;

    public CopyActions(
        CopySources sources, PlaythroughCopyService copier,
        SaveStatusService status, SaveOwners owners)
    {
        this.sources = sources;
        this.copier = copier;
        this.status = status;
        this.owners = owners;
    }

    /// <summary>
    /// Who else has saves of this game to copy from. In a group these are the group's members;
    /// solo, everyone but the account signed in for the game.
    /// </summary>
    public async Task<IReadOnlyList<KnownPerson>> OthersAsync(Game game, CancellationToken ct)
    {
        var current = (await owners.CurrentAsync(ct)).Owner;
        if (current is null)
        {
            return [];
        }

        // In a group the people you may copy from are the group's members.
        if (current.Group is { } group)
        {
            return await sources.MembersAsync(group, game.Id, ct);
        }

        // Solo, the others are everyone but the one signed in for the game's server.
        var context = await ContextAsync(game, ct);
        return context is null
            ? []
            : await sources.OthersAsync(context.Account, game.Id, ct);
    }

    /// <summary>
    /// The signed-in account's own entry for this game, when playing solo. In a group, or
    /// without a signed-in account, nobody is you.
    /// </summary>
    public async Task<KnownPerson?> OwnAsync(Game game, CancellationToken ct)
    {
        var current = (await owners.CurrentAsync(ct)).Owner;
        if (current is null || current.Group is not null)
        {
            return null;
        }

        var context = await ContextAsync(game, ct);
        return context is null
            ? null
            : await sources.SelfAsync(context.Account, game.Id, ct);
    }

    /// <summary>
    /// The copies offered under one person for this game. Reads no server.
    /// </summary>
    public static IReadOnlyList<HouseholdPlaythrough> PlaythroughsOf(KnownPerson from, Game game) =>
        CopySources.CopyableOf(from, game.Id);

    /// <summary>
    /// Copies the chosen playthrough across. A copy of your own is copied as yours; anyone
    /// else's goes in under a name of its own.
    /// </summary>
    public async Task<SaveActionResult> CopyAsync(
        Game game, KnownPerson from, HouseholdPlaythrough source, CancellationToken ct)
    {
        var context = await ContextAsync(game, ct);
        if (context is null)
        {
            return SaveActionResult.Fail(SavesActions.NoProfile);
        }

        return context.Account.Key == from.Key
            ? await copier.CopyOwnAsync(context, source.Id, ct)
            : await copier.CopyAsync(
                context, new CopySelection(from, source, CopySources.DefaultName(source, from.Name)), ct);
    }

    private async Task<SaveContext?> ContextAsync(Game game, CancellationToken ct)
    {
        var owner = (await owners.CurrentAsync(ct)).Owner;
        return owner is null ? null : (await status.GetAsync(owner.Id, game, ct)).Context;
    }
}
