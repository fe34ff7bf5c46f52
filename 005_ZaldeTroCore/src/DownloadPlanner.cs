using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

// Finds what is missing: the head versions of the household's playthroughs that are not on this computer.
//
// Every playthrough that is not hidden is looked at, not only the current one.
public sealed class DownloadPlanner(HouseholdRefresher refresher, VersionStore versions)
{
    // Each playthrough that is not hidden and has a head version, with the person it is filed under.
    private static IEnumerable<(KnownPerson Person, HouseholdPlaythrough Playthrough, PlaythroughVersion Head)> Wanted(IEnumerable<KnownPerson> people)
    {
        foreach (var person in people)
        {
            foreach (var playthrough in person.Playthroughs)
            {
                if (playthrough.Hidden)
                {
                    continue;
                }
                if (playthrough.Latest is { } head)
                {
                    yield return (person, playthrough, head);
                }
            }
        }
    }

    // What is missing and what is already here, across every household on the computer.
    public async Task<DownloadPlan> PlanAsync(CancellationToken ct)
    {
        var refresh = await refresher.RefreshAsync(ct);
        var missing = new List<DownloadItem>();
        var kept = new HashSet<string>();
        foreach (var (person, playthrough, head) in Wanted(refresh.People))
        {
            if (await versions.FindAsync(new(playthrough.Id, head.Revision, head.Sha256), ct) is not null)
            {
                kept.Add(playthrough.GameId);
            }
            else if (refresh.Via.TryGetValue(person.ServerUrl, out var account))
            {
                missing.Add(new DownloadItem(account, playthrough.GameId, playthrough.Id, head));
            }
        }
        return new DownloadPlan(missing, [.. kept], refresh.Unreachable);
    }
}

// One save to fetch, against a server it can be got from and a signed-in copy of the person who owns it.
public record DownloadItem(Account Account, string GameId, Guid PlaythroughId, PlaythroughVersion Version);

// What is missing, which games are already kept, and how many servers could not be reached.
public record DownloadPlan(IReadOnlyList<DownloadItem> Missing, IReadOnlyList<string> KeptGames, int Unreachable);
