using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Every playthrough action except copying one in from another game, which may arrive on a
/// different platform and has its own give-up path.
/// </summary>
public sealed class PlaythroughSwitcher(UploadPlanner planner, SaveUploader uploader, HubPlaythroughs hub,
    VersionToLocalRestorer restorer)
{
    /// <summary>
    /// Puts the game onto a playthrough's newest save, if it has one.
    /// </summary>
    public async Task<SaveActionResult> SwitchAsync(SaveContext context, Guid playthroughId, CancellationToken ct)
    {
        var chosen = await ChooseAsync(context, playthroughId, ct);
        if (chosen.Value is not { } info)
        {
            return SaveActionResult.Fail(chosen.Problem);
        }

        if (info.Latest is not { } version)
        {
            return SaveActionResult.Ok;
        }

        var restored = await restorer.RestoreAsync(context, playthroughId, version, ct);
        return restored.IsDone ? SaveActionResult.Ok
            : SaveActionResult.Fail(restored.Error ?? SaveZipRestorer.NotRestored);
    }

    public async Task<SaveActionResult> CreateAsync(SaveContext context, string name, CancellationToken ct)
    {
        await PublishLocalAsync(context, ct);
        return SaveActionResult.Of(await hub.CreateAsync(context.Account, context.Game.Id, name, ct));
    }

    /// <summary>
    /// Branches off one of this game's own playthroughs.
    /// </summary>
    public async Task<SaveActionResult> CopyAsync(SaveContext context, Guid sourceId, CancellationToken ct)
    {
        await PublishLocalAsync(context, ct);
        return SaveActionResult.Of(await hub.CopyOwnAsync(context.Account, context.Game.Id, sourceId, ct));
    }

    /// <summary>
    /// Picks a playthrough without putting its save onto the device.
    /// </summary>
    public async Task<SaveActionResult> SelectAsync(SaveContext context, Guid playthroughId, CancellationToken ct) =>
        SaveActionResult.Of(await ChooseAsync(context, playthroughId, ct));

    /// <summary>
    /// The selection itself, before anything touches the device beyond keeping the local copy safe.
    /// </summary>
    private async Task<ApiResult<PlaythroughInfo>> ChooseAsync(SaveContext context, Guid playthroughId,
        CancellationToken ct)
    {
        await PublishLocalAsync(context, ct);
        return await hub.SelectAsync(context.Account, context.Game.Id, playthroughId, ct);
    }

    // Anything local goes up as its own version first, under the playthrough it belongs to,
    // rather than being left on the hub to look like someone else's save.
    private async Task PublishLocalAsync(SaveContext context, CancellationToken ct)
    {
        var plan = await planner.PlanOwnerAsync(context, ct);
        if (plan is not null)
        {
            await uploader.UploadAsync(context, plan, ct);
        }
    }
}
