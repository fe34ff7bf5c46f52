/*
 * Each read asks SaveOwners for the current player again and passes that player's id to the
 * catalog or status service. Switching and creating do not look up the player. They use the save
 * context inside an overview from LoadAsync, so that call must come first.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The calls behind the Saves menu: read the overview, switch playthroughs, make a new one.
/// </summary>
public sealed class SavesActions
{
    /// <summary>
    /// Returned by SwitchAsync and CreateAsync when the overview they get carries no save context.
    /// </summary>
    public const string NoProfile = "Choose who is playing first.";

    private readonly SavesCatalog catalog;
    private readonly PlaythroughSwitcher switcher;
    private readonly SaveOwners owners;
    private readonly SaveStatusService status;

    public SavesActions(
        SavesCatalog catalog,
        PlaythroughSwitcher switcher,
        SaveOwners owners,
        SaveStatusService status)
    {
        this.catalog = catalog;
        this.switcher = switcher;
        this.owners = owners;
        this.status = status;
    }

    /// <summary>Which player's saves are here.</summary>
    public Task<SaveOwnerResult> OwnerAsync(CancellationToken ct) => owners.CurrentAsync(ct);

    /// <summary>The read of the screen, or null when no player is chosen.</summary>
    public async Task<SavesOverview?> LoadAsync(Game game, CancellationToken ct)
    {
        // LoadAsync has three outcomes. An owner error gives an overview with no listing that
        // shows the error. No player gives null. Otherwise the catalog builds the overview.
        var owner = await owners.CurrentAsync(ct);
        // The error is checked before Owner, so it wins even when an owner is also present.
        if (owner.Error is not null)
        {
            return new SavesOverview(new SaveStatusInfo(SaveStatus.NotSetUp, null), null, owner.Error);
        }
        return owner.Owner is null ? null : await catalog.LoadAsync(owner.Owner.Id, game, ct);
    }

    public async Task AcknowledgeAsync(Game game, CancellationToken ct)
    {
        // Without a player there is nothing to acknowledge, and the call returns quietly. An owner
        // error is ignored here.
        var owner = (await owners.CurrentAsync(ct)).Owner;
        if (owner is not null)
        {
            await catalog.AcknowledgeAsync(owner.Id, game, ct);
        }
    }

    public async Task<SaveStatusInfo?> StatusAsync(Game game, CancellationToken ct)
    {
        var owner = (await owners.CurrentAsync(ct)).Owner;
        // Null means no player is chosen, which is different from any status the service reports.
        return owner is null ? null : await status.GetAsync(owner.Id, game, ct);
    }

    /// <summary>
    /// The overview is a snapshot, so the switch acts on the context it was loaded with, even if
    /// the player has changed since then.
    /// </summary>
    public async Task<SaveActionResult> SwitchAsync(SavesOverview overview, Guid playthroughId, CancellationToken ct)
        => overview.Status.Context is { } context
            ? await switcher.SwitchAsync(context, playthroughId, ct)
            : SaveActionResult.Fail(NoProfile);

    /// <summary>
    /// Uses the same guard as SwitchAsync. Without a context, nothing reaches the switcher.
    /// </summary>
    public async Task<SaveActionResult> CreateAsync(SavesOverview overview, CancellationToken ct)
        => overview.Status.Context is { } context
            ? await switcher.CreateAsync(context, null, ct)
            : SaveActionResult.Fail(NoProfile);
}
