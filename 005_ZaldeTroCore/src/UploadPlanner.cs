using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Works out where a local save would be uploaded before the player has been asked anything.</summary>
public sealed class UploadPlanner(CurrentPlaythroughs current, SyncStateStore store)
{
    /// <summary>Prompting resolves a playthrough for the exit itself; bounding it to the lookup budget keeps this estimate from adding a second unanswered wait to a prompt.</summary>
    public async Task<UploadPlan?> PlanAsync(SaveContext context, CancellationToken ct)
    {
        var server = await NetworkBudget.RunAsync(NetworkBudget.Lookup, ct, token =>
            current.EnsureAsync(context.Account, context.Game.Id, token));
        var known = server is not null
            ? new CurrentPlaythrough(server.Id, server.Name)
            : await current.CachedAsync(context.ProfileId, context.Game.Id, ct);
        if (known is null) return new UploadPlan(null, "First playthrough", 0, false);
        var state = await store.GetAsync(context.ProfileId, ct);
        return PlanOf(state, known.Id, known.Name);
    }

    /// <summary>Who the local save belongs to, from what this PC already knows. No network.</summary>
    public async Task<UploadPlan?> PlanOwnerAsync(SaveContext context, CancellationToken ct)
    {
        var state = await store.GetAsync(context.ProfileId, ct);
        if (!state.LocalOwner.TryGetValue(context.Game.Id, out var owner)) return null;
        var name = state.Current.GetValueOrDefault(context.Game.Id) is { } known && known.Id == owner
            ? known.Name : "Playthrough";
        return PlanOf(state, owner, name);
    }

    private static UploadPlan PlanOf(SyncState state, Guid id, string name)
    {
        var version = state.Versions.GetValueOrDefault(id.ToString());
        return new UploadPlan(id, name, version?.Revision ?? 0, false, version?.ContentHash);
    }
}
