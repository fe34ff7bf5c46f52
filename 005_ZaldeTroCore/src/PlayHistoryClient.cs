/*
 * Passes an account's play-history requests through AccountApi: a GET lists the play info for each
 * of the account's games, and a PUT writes one game's update.
 */
using System.Threading;
using System.Threading.Tasks;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Talks to Selmenex's Console Hub's play-history API.</summary>
public sealed class PlayHistoryClient : IPlayHistoryClient
{
    private AccountApi api;

    public PlayHistoryClient(AccountApi api) { this.api = api; }

    public Task<ApiResult<GamePlayInfo[]>> ListAsync(Account account, CancellationToken ct) =>
        api.GetAsync<GamePlayInfo[]>(account, "/api/play-history", ct);

    /// <summary>
    /// HubProtocol builds the route from the game id, and PlayHistorySync handles a conflict answer
    /// by re-reading the totals and trying the write again.
    /// </summary>
    public Task<ApiResult<GamePlayInfo>> PutAsync(
        Account account, string gameId, GamePlayUpdate update, CancellationToken ct) =>
        api.PutAsync<GamePlayInfo>(account, HubProtocol.PlayHistoryGameRoute(gameId), update, ct);
}
