namespace ZaldeTro.Core;

using System.Threading;
using ZaldeTro.Contracts;

/// <summary>
/// Playthrough actions in the hub.
/// </summary>
/// <remarks>
/// Picking which one plays is not here: that is the user's local preference, and the UI keeps it.
/// </remarks>
public sealed class HubPlaythroughs(IPlaythroughClient client, CurrentPlaythroughs current, IHouseholdClient household)
{
    /// <summary>
    /// What copy says when the hub has signed out.
    /// </summary>
    public const string NeedsSession = "Sign in online with the PIN to copy saves.";

    /// <summary>Starts a fresh playthrough, and wears it.</summary>
    public async Task<ApiResult<PlaythroughInfo>> CreateAsync(Account account, string gameId, string name, CancellationToken ct)
    {
        ApiResult<PlaythroughInfo> created = await client.CreateAsync(account, gameId, new CreatePlaythroughRequest(name, true), ct);
        if (created.Value is PlaythroughInfo info)
        {
            await current.RememberAsync(account.ProfileId, info, ct);
        }

        return created;
    }

    /// <summary>Wears an existing playthrough and returns what it holds.</summary>
    public async Task<ApiResult<PlaythroughInfo>> SelectAsync(Account account, string gameId, Guid playthroughId, CancellationToken ct)
    {
        ApiResult<GamePlaythroughs> selected = await client.SelectAsync(account, gameId, playthroughId, ct);
        if (selected.Value is not GamePlaythroughs list)
        {
            return ApiResult<PlaythroughInfo>.Fail(selected.Problem, selected.Status);
        }

        PlaythroughInfo? info = list.Playthroughs.FirstOrDefault(p => p.Id == playthroughId);
        if (info is null)
        {
            // The list came back without the one just asked for: concurrent edit. Say so rather
            // than wearing nothing.
            return ApiResult<PlaythroughInfo>.Fail("That playthrough is not there any more.", 404);
        }

        await current.RememberAsync(account.ProfileId, info, ct);
        return ApiResult<PlaythroughInfo>.Ok(info);
    }

    /// <summary>Copies your own playthrough to a new one of your own.</summary>
    public async Task<ApiResult<PlaythroughInfo>> CopyOwnAsync(Account account, string gameId, Guid sourceId, CancellationToken ct)
    {
        // The copy needs the source's name, and the names already taken, to make its own.
        ApiResult<GamePlaythroughs> listed = await client.ListAsync(account, gameId, ct);
        PlaythroughInfo? source = listed.Value?.Playthroughs.FirstOrDefault(p => p.Id == sourceId);
        if (listed.Value is not GamePlaythroughs list || source is null)
        {
            return ApiResult<PlaythroughInfo>.Fail(listed.Error ?? "That playthrough is not there any more.", listed.IsOk ? 404 : listed.Status);
        }

        string name = PlaythroughNaming.OwnCopyName(source.Name, list.Playthroughs.Select(p => p.Name));

        ApiResult<PlaythroughInfo> copied = await household.CopyAsync(account, sourceId, name, ct);

        // Once the copy is made, select again the playthrough the list named as current.
        if (copied.IsOk && list.CurrentId is Guid now)
        {
            await client.SelectAsync(account, gameId, now, ct);
        }

        // A lost session gets the hub's own sentence; anything else the call said is passed along.
        bool needsSession = copied.Error == AccountApi.SignInAgain;
        return copied.IsOk || !needsSession ? copied : ApiResult<PlaythroughInfo>.Fail(NeedsSession, copied.Status);
    }

    /// <summary>What a playthrough holds.</summary>
    public Task<ApiResult<PlaythroughVersion[]>> VersionsAsync(Account account, Guid playthroughId, CancellationToken ct)
        => client.VersionsAsync(account, playthroughId, ct);

    /// <summary>Renames a playthrough.</summary>
    public Task<ApiResult<PlaythroughInfo>> RenameAsync(Account account, Guid playthroughId, string name, CancellationToken ct)
        => client.RenameAsync(account, playthroughId, name, ct);

    /// <summary>Hides a playthrough.</summary>
    public async Task<ApiResult<GamePlaythroughs>> HideAsync(Account account, Guid playthroughId, CancellationToken ct)
    {
        ApiResult<GamePlaythroughs> hidden = await client.HideAsync(account, playthroughId, ct);

        // The hide may move which playthrough is current; remember the one the list now names.
        if (hidden.Value is GamePlaythroughs list
            && list.Playthroughs.FirstOrDefault(p => p.Id == list.CurrentId) is PlaythroughInfo info)
        {
            await current.RememberAsync(account.ProfileId, info, ct);
        }

        return hidden;
    }
}
