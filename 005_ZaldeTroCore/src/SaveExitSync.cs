using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// What leaving a game's session produced, for the UI and the background sync alike:
/// where the account stands and whether time to share with the group has appeared.
/// </summary>
public sealed record ExitOutcome(SaveAvailability Availability, bool TimeToGroup);

/// <summary>The session-exit work for a game's save and playtime.</summary>
public sealed class SaveExitSync(
    SaveContextResolver resolver,
    UploadPlanner planner,
    SaveUploader uploader,
    PlaytimeSync playtime)
{
    /// <summary>Uploads the save the game left and adds the session's time to the playthrough.</summary>
    public async Task<ExitOutcome> ExitAsync(GameLaunch launch, GameSession session, CancellationToken ct)
    {
        var resolved = await resolver.ResolveAsync(launch.OwnerId, launch.Game, ct);
        if (resolved.Context is not { } context)
        {
            return new ExitOutcome(resolved.Availability, false);
        }

        if (await planner.PlanAsync(context, ct) is { } plan)
        {
            await uploader.UploadAsync(context, plan, ct);
        }

        await playtime.AddAsync(context.Account, launch.Game.Id, session, ct);
        return new ExitOutcome(resolved.Availability, launch.GroupId is not null);
    }
}
