/*
 * Moves save zips between this device and the server as raw bytes. Every call runs inside the
 * account's token wrapper and is sent through the hub's streaming send. A download writes the body
 * to a file and takes the expected SHA-256 from a response header. An upload streams a zip with
 * hash and device headers and reads a JSON reply.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed class HubBinaryApi
{
    private HubApi hub;

    private AccountApi accounts;

    public HubBinaryApi(HubApi hub, AccountApi accounts)
    {
        this.hub = hub;
        this.accounts = accounts;
    }

    public Task<ApiResult<DownloadedSave>> DownloadAsync(Account account, string route, string toPath, CancellationToken ct) =>
        accounts.WithTokenAsync(account, token =>
        {
            var request = new HttpRequestMessage(HttpMethod.Get, account.Url(route));
            return hub.SendStreamAsync<DownloadedSave>(request, token, (response, cancel) => SaveToAsync(response, toPath, cancel), ct);
        }, ct);

    /// <summary>
    /// The base revision goes in the query, so revision 7 gives route?baseRevision=7.
    /// </summary>
    public Task<ApiResult<PlaythroughVersion>> UploadAsync(Account account, string route, SaveUpload upload, CancellationToken ct) =>
        PutZipAsync<PlaythroughVersion>(account, $"{route}?baseRevision={upload.BaseRevision}", upload, ct);

    /// <summary>
    /// A branch becomes an upload with base revision 0 and no device, so the account's device name
    /// is sent. The name is URL-escaped, and from and fromRevision are added only when FromId is
    /// set.
    /// </summary>
    public Task<ApiResult<PlaythroughInfo>> UploadBranchAsync(Account account, string route, BranchUpload branch, CancellationToken ct) =>
        PutZipAsync<PlaythroughInfo>(
            account,
            route + "?" + ($"name={Uri.EscapeDataString(branch.Name)}&select={branch.Select}" +
                (branch.FromId is { } from ? $"&from={from}&fromRevision={branch.FromRevision}" : "")),
            new SaveUpload(0, branch.ZipPath, branch.Sha256, null, branch.ContentHash),
            ct);

    private Task<ApiResult<T>> PutZipAsync<T>(Account account, string routeAndQuery, SaveUpload upload, CancellationToken ct) =>
        accounts.WithTokenAsync(account, async token =>
        {
            // The file stays open until the send finishes, because the request content streams
            // from it.
            await using var file = new FileStream(upload.ZipPath, FileMode.Open, FileAccess.Read, FileShare.Read);
            var request = new HttpRequestMessage(HttpMethod.Put, account.Url(routeAndQuery)) { Content = new StreamContent(file) };
            request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            request.Headers.Add("X-Content-SHA256", upload.Sha256);
            request.Headers.Add("X-Device", upload.Device ?? account.DeviceName);
            // The content hash header is sent only when the hash is non-empty.
            if (upload.ContentHash is { Length: > 0 } hash)
            {
                request.Headers.Add("X-Content-Hash", hash);
            }

            return await hub.SendStreamAsync<T>(request, token, HubApi.ReadJsonAsync<T>, ct);
        }, ct);

    private static async Task<ApiResult<DownloadedSave>> SaveToAsync(HttpResponseMessage response, string toPath, CancellationToken ct)
    {
        // Only the header's first value is used; the body is written even when the header is
        // absent.
        var sha = response.Headers.TryGetValues("X-Content-SHA256", out var values) ? values.FirstOrDefault() : null;
        // FileMode.Create replaces any existing file, and the block closes the file before the
        // result is built.
        await using (var file = new FileStream(toPath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            await response.Content.CopyToAsync(file, ct);
        }

        // A missing hash header makes the result a failure, while the written file stays on disk.
        return sha is null
            ? ApiResult<DownloadedSave>.Fail("The server did not say what the save should contain.")
            : ApiResult<DownloadedSave>.Ok(new DownloadedSave(toPath, sha));
    }
}
