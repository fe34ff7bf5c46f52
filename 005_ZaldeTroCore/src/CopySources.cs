using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Where Copy <c>from</c> reads its people.
///
/// The household is refreshed from the network within a budget of five seconds; when the
/// refresh gives nothing back in time, the cached household is used instead.
/// </summary>
public sealed class CopySources
{
    // How long a refresh may take before the cached household is used.
    private static readonly TimeSpan RefreshBudget = TimeSpan.FromSeconds(5);

    private readonly HouseholdRefresher refresher;
    private readonly HouseholdCache cache;

    public CopySources(HouseholdRefresher refresher, HouseholdCache cache)
    {
        this.refresher = refresher;
        this.cache = cache;
    }

    /// <summary>
    /// Everyone but the active account who has anything of this game to copy.
    /// </summary>
    public async Task<IReadOnlyList<KnownPerson>> OthersAsync(
        Account active, string gameId, CancellationToken ct)
    {
        var people = await PeopleAsync(ct);
        return Others(people, active, gameId);
    }

    /// <summary>
    /// The same rule with nobody asked: only the cached household is read.
    /// </summary>
    public async Task<IReadOnlyList<KnownPerson>> CachedOthersAsync(
        Account active, string gameId, CancellationToken ct)
    {
        var people = await cache.ListAsync(ct);
        return Others(people, active, gameId);
    }

    /// <summary>The active account's own entry, when it has anything of this game to copy.</summary>
    public async Task<KnownPerson?> SelfAsync(Account active, string gameId, CancellationToken ct)
    {
        var people = await PeopleAsync(ct);
        return Copyable(people, gameId, p => p.Key == active.Key).FirstOrDefault();
    }

    /// <summary>
    /// The group's members who have anything of this game to copy: people on the group's
    /// server whose user id the group names.
    /// </summary>
    public async Task<IReadOnlyList<KnownPerson>> MembersAsync(
        GroupOwner group, string gameId, CancellationToken ct)
    {
        var people = await PeopleAsync(ct);
        return Copyable(people, gameId, p =>
            p.ServerUrl == group.ServerUrl && group.Members.Any(m => m.UserId == p.UserId));
    }

    /// <summary>
    /// The copies a person is offered for a game: ones with a latest version, and nothing they
    /// have hidden.
    /// </summary>
    public static IReadOnlyList<HouseholdPlaythrough> CopyableOf(KnownPerson person, string gameId) =>
        [..person.Playthroughs.Where(
            p => p.GameId == gameId && !p.Hidden && p.Latest is not null)];

    /// <summary>
    /// The name a copy goes in under; see <see cref="PlaythroughNaming"/>.
    /// </summary>
    public static string DefaultName(HouseholdPlaythrough source, string ownerName) =>
        PlaythroughNaming.CopyName(source.Name, ownerName);

    private async Task<IReadOnlyList<KnownPerson>> PeopleAsync(CancellationToken ct) =>
        (await NetworkBudget.RunAsync(RefreshBudget, ct, refresher.RefreshAsync))?.People
        ?? await cache.ListAsync(ct);

    private static IReadOnlyList<KnownPerson> Others(
        IReadOnlyList<KnownPerson> people, Account active, string gameId) =>
        Copyable(people, gameId, p => p.Key != active.Key);

    private static IReadOnlyList<KnownPerson> Copyable(
        IReadOnlyList<KnownPerson> people, string gameId, Func<KnownPerson, bool> include) =>
        [..people
            .Where(p => include(p) && CopyableOf(p, gameId).Count > 0)
            .OrderBy(p => p.Name, StringComparer.CurrentCultureIgnoreCase)];
}
