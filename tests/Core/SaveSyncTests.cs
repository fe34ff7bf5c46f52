/*
 * Covers two save paths. Leaving a game with no signed-in account reports that there is no account
 * and records no upload, and the version store files a save zip by playthrough, revision and
 * content hash.
 */
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.Core;

public class SaveSyncTests
{
    private static readonly CancellationToken None = CancellationToken.None;

    [Fact]
    public async Task Without_an_account_nothing_is_sent_and_the_outcome_says_so()
    {
        using var host = new AppHost();
        var folder = Steps.MakeGame(Path.Combine(host.Root, "games"), "Quest", "Quest.exe");
        var game = new Game("quest", "Quest", folder, Path.Combine(folder, "Quest.exe"), null);
        var session = new GameSession(game.Id, DateTimeOffset.UtcNow, DateTimeOffset.UtcNow, TimeSpan.FromMinutes(1));

        var outcome = await host.Get<SaveExitSync>().ExitAsync(new GameLaunch(game, "ann"), session, None);

        Assert.Equal(SaveAvailability.NoAccount, outcome.Availability);
        Assert.Empty((await host.Get<SyncStateStore>().GetAsync("ann", None)).Uploads);
    }

    [Fact]
    public async Task The_version_store_keeps_a_zip_under_its_revision_and_hash_and_refuses_a_wrong_hash()
    {
        using var host = new AppHost();
        var zip = Path.Combine(host.Root, "save.zip");
        File.WriteAllText(zip, "zip bytes");
        var sha = await FileHash.OfFileAsync(zip, None);
        var store = host.Get<VersionStore>();
        var playthrough = Guid.NewGuid();

        var kept = await store.StoreAsync(new VersionKey(playthrough, 3, sha), zip, None);
        // The second store, at revision 4, returns null, and revision 3 stays the latest, so a
        // refused zip adds no revision.
        var refused = await store.StoreAsync(new VersionKey(playthrough, 4, new string('0', 64)), zip, None);

        Assert.NotNull(kept);
        // A kept zip is named revision, hyphen, hash, and FindAsync returns that same path for the
        // same key.
        Assert.Equal($"3-{sha}.zip", Path.GetFileName(kept));
        Assert.Equal(kept, await store.FindAsync(new VersionKey(playthrough, 3, sha), None));
        Assert.Null(refused);
        Assert.Equal(3, (await store.LatestAsync(playthrough, None))?.Revision);
    }
}
