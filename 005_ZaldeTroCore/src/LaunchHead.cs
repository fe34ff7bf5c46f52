using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The playthrough a game launch belongs to - and so which save a play-session rides on - fetched while
/// the player's spinner counts, with the device's last-synced playthrough as the fallback when the Hub is
/// unreachable or answers nothing. The launch path already carries the budget and the offline fallback
/// everywhere else, so a synced game still launches as-is offline.
/// </summary>
public sealed class LaunchHead(HubCatchUp catchUp, CurrentPlaythroughs current, VersionStore versions)
{
    /// <summary>The playthrough and its head, for a game to launch under; null when the Hub's playthrough
    /// has no version yet, or when the Hub answers nothing and there is no synced history to fall back on.</summary>
    public async Task<LaunchTarget?> FindAsync(SaveContext context, CancellationToken ct)
    {
        PlaythroughInfo? fresh = await NetworkBudget.RunAsync(NetworkBudget.Launch, ct, token => catchUp.CurrentAsync(context, token));
        if (fresh is not null) return fresh.Latest is { } latest ? new LaunchTarget(fresh.Id, latest) : null;
        CurrentPlaythrough? cached = await current.CachedAsync(context.ProfileId, context.Game.Id, ct);
        if (cached is null) return null;
        LocalVersion? local = await versions.LatestAsync(cached.Id, ct);
        return local is null ? null : new LaunchTarget(cached.Id, local.AsHubVersion());
    }
}

/// <summary>Where a game launch rides under: the playthrough a play-session is for.</summary>
public record LaunchTarget(Guid PlaythroughId, PlaythroughVersion Head);
