namespace ZaldeTro.Core;

/// <summary>
/// Issues server requests on behalf of an account: it reaches the token store for the
/// account's key and attaches the stored bearer token. Without a token, the request
/// fails asking the user to sign in again.
/// </summary>
public sealed class AccountApi
{
    public const string SignInAgain = "Sign in again to do this.";

    private AccountStore accounts;
    private HubApi api;

    public AccountApi(AccountStore accounts, HubApi api)
    {
        this.accounts = accounts;
        this.api = api;
    }

    public Task<ApiResult<T>> GetAsync<T>(Account account, string route, CancellationToken ct) =>
        WithTokenAsync(account, token => api.GetAsync<T>(account.Url(route), token, null, ct), ct);

    public Task<ApiResult<T>> PostAsync<T>(Account account, string route, object? body, CancellationToken ct) =>
        WithTokenAsync(account, token => api.PostAsync<T>(account.Url(route), body, token, ct), ct);

    public Task<ApiResult<T>> PostSlowAsync<T>(Account account, string route, object? body, CancellationToken ct) =>
        WithTokenAsync(account, token => api.PostSlowAsync<T>(account.Url(route), body, token, ct), ct);

    public Task<ApiResult<T>> PutAsync<T>(Account account, string route, object? body, CancellationToken ct) =>
        WithTokenAsync(account, token => api.PutAsync<T>(account.Url(route), body, token, ct), ct);

    public Task<ApiResult<T>> DeleteAsync<T>(Account account, string route, CancellationToken ct) =>
        WithTokenAsync(account, token => api.DeleteAsync<T>(account.Url(route), token, ct), ct);

    public async Task<ApiResult<T>> WithTokenAsync<T>(Account account, Func<string, Task<ApiResult<T>>> call, CancellationToken ct)
    {
        var token = await accounts.GetTokenAsync(account.Key, ct);
        return token == null ? ApiResult<T>.Fail(SignInAgain) : await call(token);
    }
}
