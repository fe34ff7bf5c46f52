/*
 * Fetches the account's play groups from the server through the account API.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed class GroupSavesClient
{
    private AccountApi api;

    public GroupSavesClient(AccountApi api)
    {
        this.api = api;
    }

    public Task<ApiResult<PlayGroupInfo[]>> ListAsync(Account account, CancellationToken ct)
        => api.GetAsync<PlayGroupInfo[]>(account, "/api/groups", ct);
}
