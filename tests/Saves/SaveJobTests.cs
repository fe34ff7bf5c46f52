using Avalonia.Headless.XUnit;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Tests.Support;

namespace ZaldeTro.Tests.Saves;

public class SaveJobTests
{
    [Fact]
    public async Task A_save_written_by_a_game_reaches_the_hub_as_a_version_and_an_unchanged_one_is_not_sent_again()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        await pc.SignInAsync(hub.Url);

        var run = await pc.PlayAsync("first");
        // With an empty line the script writes nothing, so the save is unchanged and no second
        // version is sent. The latest revision therefore stays 1.
        await pc.PlayAsync("");

        Assert.Null(run.Error);
        var main = Assert.Single(await pc.PlaythroughsAsync());
        Assert.Equal(1, main.Latest?.Revision);
    }

    [AvaloniaFact]
    public async Task The_hub_s_newer_version_is_restored_before_launch_onto_a_PC_that_has_no_save_yet()
    {
        using var hub = new HubStandIn();
        using var other = new SaveHubHost();
        using var pc = new SaveHubHost();
        await other.SignInAsync(hub.Url);
        await pc.SignInAsync(hub.Url);
        // The example game's save lives in the home folder, so a leftover from an earlier run is
        // removed first.
        if (Directory.Exists(SaveHubHost.ExampleSave)) Directory.Delete(SaveHubHost.ExampleSave, true);
        await other.PlayExampleQuestAsync();
        Directory.Delete(SaveHubHost.ExampleSave, true);   // this PC never had the save

        var quest = await pc.PlayExampleQuestAsync();

        // The other PC's save, restored before launch, is run once more here, so the file reads
        // runs=2 and the hub holds revision 2.
        Assert.Equal("runs=2\n", File.ReadAllText(Path.Combine(SaveHubHost.ExampleSave, "save.txt")));
        Assert.Equal(2, Assert.Single(await pc.PlaythroughsAsync(quest.Id)).Latest?.Revision);
    }

    [AvaloniaFact]
    public async Task Two_players_seated_together_save_as_their_group_not_as_the_host()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        var ann = await pc.SignInAsync(hub.Url);
        var bob = await pc.Host.SignInMemberAsync(ann, "bob@example.test", "Bob", "Bob-Pass-1234");
        await pc.SeatAsync(1, bob);
        if (Directory.Exists(SaveHubHost.ExampleSave)) Directory.Delete(SaveHubHost.ExampleSave, true);

        var quest = await pc.PlayExampleQuestAsync();

        // Two seated players save under a group account derived from the hub and both user ids.
        // Nothing is saved under the administrator's own account.
        var group = await pc.Get<SaveContextResolver>().AccountOfAsync(GroupIds.Of(hub.Url, [ann.UserId, bob.UserId]), default);
        Assert.Equal(1, Assert.Single(await pc.PlaythroughsAsync(quest.Id, group)).Latest?.Revision);
        Assert.Empty(await pc.PlaythroughsAsync(quest.Id, ann));
    }

    [Fact]
    public async Task When_the_hub_moved_on_during_play_both_are_kept_as_a_branch_and_noticed()
    {
        using var hub = new HubStandIn();
        using var pc = new SaveHubHost();
        // This second PC shares the first one's game folder, so both play the same save.
        using var other = new SaveHubHost(pc);
        await pc.SignInAsync(hub.Url);
        await other.SignInAsync(hub.Url);
        await pc.PlayAsync("start");

        // While here.hold exists the "here" run waits, touching here.playing. The loop polls up to
        // 600 times at 50 ms, about 30 seconds, for that file. Only then does the other PC play
        // "there", moving the hub on before the hold is removed.
        var hold = Path.Combine(pc.Game.Folder, "here.hold");
        File.WriteAllText(hold, "");
        var playing = pc.PlayAsync("here");
        for (var i = 0; i < 600 && !File.Exists(Path.Combine(pc.Game.Folder, "here.playing")); i++) await Task.Delay(50);
        await other.PlayAsync("there");
        File.Delete(hold);
        await playing;

        var both = await pc.PlaythroughsAsync();
        var main = both.Single(p => p.BranchedFromId is null);
        var branch = both.Single(p => p.BranchedFromId == main.Id);
        // The other PC's save became revision 2 of the main playthrough. The held run's save was
        // kept as a branch from it, and that branch is marked current.
        Assert.Equal(2, main.Latest?.Revision);
        Assert.True(branch.IsCurrent);
        var page = await pc.Get<GamePageData>().LoadAsync(pc.Game, default);
        Assert.Equal(branch.Name, page.Playthrough);
        // The game page names the branch as the current playthrough, and its notice ends with both
        // names.
        Assert.EndsWith($"{main.Name} and {branch.Name}", page.Notice);
    }

    [Fact]
    public async Task An_upload_while_the_hub_is_down_is_queued_and_sent_when_it_is_back()
    {
        using var hub = new HubStandIn();
        using var link = new HubLink(hub.Url);
        using var pc = new SaveHubHost();
        await pc.SignInAsync(link.Url);

        // Played twice before the hub ever heard of the game: the second save follows the first, not a branch.
        link.Down = true;
        await pc.PlayAsync("one");
        await pc.PlayAsync("two");
        // Both saves are waiting in the profile's sync state as queued uploads.
        Assert.Equal(2, (await pc.Get<SyncStateStore>().GetAsync(pc.Account.ProfileId, default)).Uploads.Count);

        link.Down = false;
        // Flushing after the link is back sends the queue, leaving it empty. The two saves form
        // one playthrough at revision 2.
        await pc.Get<PendingSync>().FlushAllAsync(default);

        Assert.Empty((await pc.Get<SyncStateStore>().GetAsync(pc.Account.ProfileId, default)).Uploads);
        Assert.Equal(2, Assert.Single(await pc.PlaythroughsAsync()).Latest?.Revision);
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
        // This PC's own save differs before the copy, so the copy's effect shows in the file.
        File.WriteAllText(pc.SavePath, "ann\n");

        var copy = pc.Get<CopyActions>();
        var bob = Assert.Single(await copy.OthersAsync(pc.Game, default));
        var source = Assert.Single(CopyActions.PlaythroughsOf(bob, pc.Game));
        Assert.Null((await copy.CopyAsync(pc.Game, bob, source, default)).Error);

        Assert.Equal("bob\n", File.ReadAllText(pc.SavePath));
        var current = Assert.Single(await pc.PlaythroughsAsync(), p => p.IsCurrent);
        // The copied playthrough becomes current under a name that marks its source. The next play
        // here adds revision 2 to it.
        Assert.Equal("Main (from Bob)", current.Name);
        await pc.PlayAsync("ann");
        Assert.Equal(2, Assert.Single(await pc.PlaythroughsAsync(), p => p.IsCurrent).Latest?.Revision);
    }
}
