using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Restores the chosen playthrough's shared save over the local set before a launch,
/// by asking the playthrough's holders for that version — only when that's what games should run on:
/// never over work that hasn't been shared yet, never when this machine's own set already
/// is that version. Best-effort by nature: a save that can't be restored, or a network
/// that can't be reached, still falls through to playing — skipping a sync polish mustn't
/// stop someone from playing their own game.
/// </summary>
public sealed class SaveLaunchPreparer(
    SaveContextResolver resolver,
    LaunchHead head,
    VersionToLocalRestorer restorer,
    SyncStateStore store)
{
    /// <summary>Bring the launch's save up to the playthrough's shared head, when that's safe.</summary>
    public async Task PrepareAsync(GameLaunch launch, CancellationToken ct)
    {
        var context = (await resolver.ResolveAsync(launch.OwnerId, launch.Game, ct)).Context;
        if (context is null)
        {
            return;
        }

        if (await head.FindAsync(context, ct) is not { } target)
        {
            return;
        }

        var state = await store.GetAsync(context.ProfileId, ct);
        if (state.Uploads.Any(upload => upload.GameId == launch.Game.Id))
        {
            return;
        }

        if (state.LocalOwner.GetValueOrDefault(launch.Game.Id) == target.PlaythroughId &&
            state.Versions.GetValueOrDefault(target.PlaythroughId.ToString()) is { } local &&
            local.Revision >= target.Head.Revision)
        {
            return;
        }

        await NetworkBudget.RunAsync(NetworkBudget.Download, ct,
            token => restorer.RestoreAsync(context, target.PlaythroughId, target.Head, token));
    }
}
