namespace ZaldeTro.Core;

/// <summary>
/// The Hub coming back. Two things can change that are worth checking about right away:
/// sends that waited out an outage, and saves another PC has put on the Hub since this one
/// last asked.
/// </summary>
public sealed class SaveSyncOnConnect
{
    private readonly DeviceConnection _connection;
    private readonly PendingSync _pending;
    private readonly SaveDownloader _downloader;

    public SaveSyncOnConnect(DeviceConnection connection, PendingSync pending, SaveDownloader downloader)
    {
        _connection = connection;
        _pending = pending;
        _downloader = downloader;
    }

    public void Start()
    {
        _connection.Connected += () => _ = SyncAsync();
        _ = SyncAsync();
    }

    /// <summary>
    /// A reason to check the Hub now rather than later.
    /// </summary>
    public void DownloadSoon() => _ = SyncAsync();

    private async Task SyncAsync()
    {
        try
        {
            await _pending.FlushAllAsync(CancellationToken.None);
            await _downloader.RunAsync(CancellationToken.None);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException) { }
    }
}
