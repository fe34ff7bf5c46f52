using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

// One current playthrough per game, recorded in the sync store. Getting the current one means listing first and only creating one when there is none.
public sealed class CurrentPlaythroughs(IPlaythroughClient client, SyncStateStore store)
{
    // The current playthrough for a game, creating the first one if there is none, and recording it locally. Null when the server could not be reached.
    public async Task<PlaythroughInfo?> EnsureAsync(Account account, string gameId, CancellationToken ct)
    {
        var list = (await client.ListAsync(account, gameId, ct)).Value;
        if (list is null)
        {
            return null;
        }

        var current = list.Playthroughs.FirstOrDefault(p => p.Id == list.CurrentId);
        if (current is null)
        {
            var created = (await client.CreateAsync(account, gameId, new CreatePlaythroughRequest(null, true), ct)).Value;
            if (created is null)
            {
                return null;
            }
            current = created;
        }

        await RememberAsync(account.ProfileId, current, ct);
        return current;
    }

    // Records which playthrough a game is being played on.
    public Task RememberAsync(string profileId, PlaythroughInfo current, CancellationToken ct) =>
        store.UpdateAsync(profileId, state => state.Current[current.GameId] = new CurrentPlaythrough(current.Id, current.Name), ct);

    // Remembers a list that is already at hand, along with its current playthrough when it has one.
    public async Task RememberListAsync(string profileId, GamePlaythroughs list, CancellationToken ct)
    {
        await store.UpdateAsync(profileId, state => state.Known[list.GameId] = list, ct);
        var current = list.Playthroughs.FirstOrDefault(p => p.Id == list.CurrentId);
        if (current is not null)
        {
            await RememberAsync(profileId, current, ct);
        }
    }

    // The list to work with before the server has been asked, from the last time it was.
    public async Task<GamePlaythroughs?> CachedListAsync(string profileId, string gameId, CancellationToken ct) =>
        (await store.GetAsync(profileId, ct)).Known.GetValueOrDefault(gameId);

    // The playthrough a game was playing last, recorded the last time the server was asked.
    public async Task<CurrentPlaythrough?> CachedAsync(string profileId, string gameId, CancellationToken ct) =>
        (await store.GetAsync(profileId, ct)).Current.GetValueOrDefault(gameId);
}
