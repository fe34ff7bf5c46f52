using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.Saves;

public class SaveJobTests
{
    [Fact]
    public async Task A_save_written_by_a_game_reaches_the_hub_as_a_version()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        await pc.SignInAsync(hub.Url);

        var run = await pc.PlayAsync("first");

        Assert.Null(run.Error);
        var main = Assert.Single(await PlaythroughsAsync(pc));
        Assert.Equal(1, main.Latest?.Revision);
    }

    [Fact]
    public async Task A_newer_version_on_the_hub_is_restored_before_launch()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        using var other = new SaveHubHost(pc);
        await pc.SignInAsync(hub.Url);
        await other.SignInAsync(hub.Url);
        await pc.PlayAsync("here");
        await other.PlayAsync("there");

        // This PC's own disk still holds what it left.
        File.WriteAllText(pc.SavePath, "here\n");
        await pc.PlayAsync("again");

        Assert.Equal("here\nthere\nagain\n", File.ReadAllText(pc.SavePath));
        Assert.Equal(3, Assert.Single(await PlaythroughsAsync(pc)).Latest?.Revision);
    }

    [Fact]
    public async Task When_the_hub_moved_on_during_play_both_are_kept_as_a_branch_and_noticed()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        using var other = new SaveHubHost(pc);
        await pc.SignInAsync(hub.Url);
        await other.SignInAsync(hub.Url);
        await pc.PlayAsync("start");

        var hold = Path.Combine(pc.Game.Folder, "here.hold");
        File.WriteAllText(hold, "");
        var playing = pc.PlayAsync("here");
        for (var i = 0; i < 600 && !File.Exists(Path.Combine(pc.Game.Folder, "here.playing")); i++) await Task.Delay(50);
        await other.PlayAsync("there");
        File.Delete(hold);
        await playing;

        var both = await PlaythroughsAsync(pc);
        var main = both.Single(p => p.BranchedFromId is null);
        var branch = both.Single(p => p.BranchedFromId == main.Id);
        Assert.Equal(2, main.Latest?.Revision);
        Assert.True(branch.IsCurrent);
        var page = await pc.Get<GamePageData>().LoadAsync(pc.Game, default);
        Assert.Equal(branch.Name, page.Playthrough);
        Assert.EndsWith($"{main.Name} and {branch.Name}", page.Notice);
    }

    [Fact]
    public async Task An_upload_while_the_hub_is_down_is_queued_and_sent_when_it_is_back()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        await pc.SignInAsync(hub.Url);

        // Played twice before the hub ever heard of the game: the second save follows the first, not a branch.
        pc.Network.Down = true;
        await pc.PlayAsync("one");
        await pc.PlayAsync("two");
        Assert.Equal(2, (await pc.Get<SyncStateStore>().GetAsync(pc.ProfileId, default)).Uploads.Count);

        pc.Network.Down = false;
        await pc.Get<PendingSync>().FlushAllAsync(default);

        Assert.Empty((await pc.Get<SyncStateStore>().GetAsync(pc.ProfileId, default)).Uploads);
        Assert.Equal(2, Assert.Single(await PlaythroughsAsync(pc)).Latest?.Revision);
    }

    [Fact]
    public async Task A_save_copied_from_another_household_member_becomes_the_current_one()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        using var bobs = new SaveHubHost(pc);
        await pc.SignInAsync(hub.Url);
        await bobs.SignInAsync(hub.Url, "Bob");
        await bobs.PlayAsync("bob");
        File.WriteAllText(pc.SavePath, "ann\n");

        var copy = pc.Get<CopyActions>();
        var bob = Assert.Single(await copy.OthersAsync(pc.Game, default));
        var source = Assert.Single(CopyActions.PlaythroughsOf(bob, pc.Game));
        Assert.Null((await copy.CopyAsync(pc.Game, bob, source, default)).Error);

        Assert.Equal("bob\n", File.ReadAllText(pc.SavePath));
        var current = Assert.Single(await PlaythroughsAsync(pc), p => p.IsCurrent);
        Assert.Equal("Main (from Bob)", current.Name);
        await pc.PlayAsync("ann");
        Assert.Equal(2, Assert.Single(await PlaythroughsAsync(pc), p => p.IsCurrent).Latest?.Revision);
    }

    private static async Task<IReadOnlyList<PlaythroughInfo>> PlaythroughsAsync(SaveHubHost pc)
    {
        var account = (await pc.Get<AccountStore>().ListAsync(default)).Single(a => a.ProfileId == pc.ProfileId);
        return (await pc.Get<IPlaythroughClient>().ListAsync(account, SaveHubHost.GameId, default)).Value!.Playthroughs;
    }
}
