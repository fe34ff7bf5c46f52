using ZaldeTro.Core;
using Velopack;
using Velopack.Sources;

namespace ZaldeTro.App;

// Velopack auto-update. The native VelopackApp has already run in Program.Main;
// this class checks the release feed, downloads the next package, and applies it
// on the next launch.
public sealed class AppUpdater
{
    private readonly AppChannel channel;
    private readonly UpdateManager? manager;

    public AppUpdater(AppChannel channel)
    {
        this.channel = channel;
        if (channel.UpdateFeedUrl is { } feed)
        {
            // Without VelopackApp having run (not installed, or not on Windows) there is nothing to update.
            try
            {
                var probe = new UpdateManager(new SimpleWebSource(feed));
                manager = probe.IsInstalled ? probe : null;
            }
            catch (InvalidOperationException)
            {
                manager = null;
            }
        }
    }

    // Swap in a freshly-downloaded build and relaunch. Returns either way.
    public void ApplyPending(string[] args)
    {
        var pending = manager?.UpdatePendingRestart;
        if (pending is not null) manager!.ApplyUpdatesAndRestart(pending, args);
    }

    // Fire-and-forget check + download. The next launch picks up what lands.
    public Task CheckInBackground()
        => manager is null ? Task.CompletedTask : Task.Run(CheckAndDownloadAsync);

    private async Task CheckAndDownloadAsync()
    {
        try
        {
            var update = manager is { } m ? await m.CheckForUpdatesAsync() : null;
            if (update is not null && manager is not null)
                await manager.DownloadUpdatesAsync(update);
        }
        catch (Exception e)
        {
            StartupLog.Write(channel, e);
        }
    }
}
