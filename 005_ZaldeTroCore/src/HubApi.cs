using System.Net.Http.Json;
using System.Text.Json;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The wire under the calls this application makes: it sends the JSON the Contracts say it sends,
/// reports a refused request's <c>{ "message": "…" }</c> as a problem the person can be shown, and reports
/// an unreachable server the same way — the reason is always a sentence, never a stack trace.
/// </summary>
public sealed class HubApi
{
    private readonly HttpClient _http;
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

    /// <summary>The longer wait a sign-in is given.</summary>
    private static readonly TimeSpan SlowTimeout = TimeSpan.FromSeconds(90);
    public const string Unreachable = "Could not connect to the server. Check the address and your network.";
    private const string NotUnderstood = "The server answered in a way Carl's Console does not understand.";

    /// <summary>Reads a call's successful answer off the wire — <see cref="ReadJsonAsync{T}"/> for a JSON body.</summary>
    public delegate Task<ApiResult<T>> ReadAnswer<T>(HttpResponseMessage response, CancellationToken ct);

    public HubApi(HttpClient http) => _http = http;

    public Task<ApiResult<T>> GetAsync<T>(string url, string? token = null, TimeSpan? timeout = null, CancellationToken ct = default) =>
        SendJsonAsync<T>(new(HttpMethod.Get, url, token, timeout), body: null, ct);

    public Task<ApiResult<T>> PostAsync<T>(string url, object? body, string? token, CancellationToken ct) =>
        SendJsonAsync<T>(new(HttpMethod.Post, url, token), body, ct);

    /// <summary>A sign-in, with the longer wait it alone needs — see <see cref="SlowTimeout"/>.</summary>
    public Task<ApiResult<T>> PostSlowAsync<T>(string url, object? body, string? token, CancellationToken ct) =>
        SendJsonAsync<T>(new(HttpMethod.Post, url, token, SlowTimeout), body, ct);

    public Task<ApiResult<T>> PutAsync<T>(string url, object? body, string? token, CancellationToken ct) =>
        SendJsonAsync<T>(new(HttpMethod.Put, url, token), body, ct);

    public Task<ApiResult<T>> DeleteAsync<T>(string url, string? token, CancellationToken ct) =>
        SendJsonAsync<T>(new(HttpMethod.Delete, url, token), body: null, ct);

    private record Call(HttpMethod Method, string Url, string? Token, TimeSpan? Timeout = null);

    private Task<ApiResult<T>> SendJsonAsync<T>(Call call, object? body, CancellationToken ct)
    {
        var request = new HttpRequestMessage(call.Method, call.Url);
        if (call.Token is not null)
            SignIn(request, call.Token);
        if (body is not null)
            request.Content = JsonContent.Create(body, options: ContractJson.Options);

        return SendAsync(request, call.Timeout ?? DefaultTimeout, static (r, token) => ReadJsonAsync<T>(r, token), ct);
    }

    /// <summary>
    /// Sends a request whose answer carries on for as long as it likes, signed in the same way and
    /// held to the same rules for an error, but with no ceiling on how long it takes: only the
    /// caller's cancellation ends it.
    /// </summary>
    public Task<ApiResult<T>> SendStreamAsync<T>(
        HttpRequestMessage request, string token, ReadAnswer<T> read, CancellationToken ct)
    {
        SignIn(request, token);
        return SendAsync(request, Timeout.InfiniteTimeSpan, read, ct);
    }

    private async Task<ApiResult<T>> SendAsync<T>(
        HttpRequestMessage request, TimeSpan timeout, ReadAnswer<T> read, CancellationToken ct)
    {
        try
        {
            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(timeout);   // an unreachable server is a problem to show, not a problem to wait on
            try
            {
                using var response = await _http.SendAsync(
                    request, HttpCompletionOption.ResponseHeadersRead, limit.Token);
                if (!response.IsSuccessStatusCode)
                    return ApiResult<T>.Fail(await ErrorOfAsync(response, limit.Token), (int)response.StatusCode);

                return await read(response, limit.Token);
            }
            catch (OperationCanceledException) when (!ct.IsCancellationRequested)
            {
                return ApiResult<T>.Fail(Unreachable, status: ApiStatus.Unreachable);   // our time limit, not the caller's cancellation
            }
            catch (Exception e) when (e is HttpRequestException or JsonException or NotSupportedException or IOException)
            {
                // An unparseable body — including a charset the decoder cannot read — targets the
                // protocol: it is the same mismatch as a missing field, not a network fault.
                var protocol = e is JsonException or NotSupportedException;
                return ApiResult<T>.Fail(protocol ? NotUnderstood : Unreachable, status: 0);
            }
        }
        finally
        {
            request.Dispose();   // the request is sent once and owned here from now on
        }
    }

    private static void SignIn(HttpRequestMessage request, string token) =>
        request.Headers.Authorization = new("Bearer", token);

    public static async Task<ApiResult<T>> ReadJsonAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.StatusCode == System.Net.HttpStatusCode.NoContent && typeof(T) == typeof(bool))
            return ApiResult<T>.Ok((T)(object)true);   // a 204 advertises nothing to decode

        var body = await response.Content.ReadFromJsonAsync<T>(ContractJson.Options, ct);
        return body is null ? ApiResult<T>.Fail(NotUnderstood, status: 0) : ApiResult<T>.Ok(body);
    }

    private static async Task<string> ErrorOfAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            return "This address does not look like a Carl's Console server.";

        if ((int)response.StatusCode >= 500)
            return "The server had a problem. Try again in a moment.";

        try
        {
            var error = await response.Content.ReadFromJsonAsync<ApiError>(ContractJson.Options, ct);
            if (!string.IsNullOrWhiteSpace(error?.Message))
                return error.Message;
        }
        catch (JsonException)
        {
            // Not one of the protocol's problem bodies: the generic reason below is the answer.
        }

        return "The server did not accept the request.";
    }

    private record ApiError(string? Message);
}
