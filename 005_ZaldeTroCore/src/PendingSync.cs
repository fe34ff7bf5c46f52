using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>
/// Sends whatever is still owed — queued saves, then playtime — for every account and every save group.
/// </summary>
public sealed class PendingSync
{
    private AccountStore accounts;
    private SaveQueue queue;
    private PlaytimeSync playtime;
    private SaveGroups groups;

    public PendingSync(AccountStore accounts, SaveQueue queue, PlaytimeSync playtime, SaveGroups groups)
    {
        this.accounts = accounts;
        this.queue = queue;
        this.playtime = playtime;
        this.groups = groups;
    }

    public async Task FlushAllAsync(CancellationToken ct)
    {
        foreach (Account account in await accounts.ListAsync(ct))
        {
            await FlushAsync(account, ct);
        }
        // Then each save group, through the account it resolves to.
        foreach (GroupOwner group in await groups.ListAsync(ct))
        {
            await FlushGroupAsync(group, ct);
        }
    }

    /// <summary>
    /// Settles everything owed to one account, and then to each save group the account belongs to.
    /// </summary>
    public async Task FlushAsync(Account account, CancellationToken ct)
    {
        await FlushOneAsync(account, ct);
        foreach (GroupOwner grouped in await groups.OfAsync(account.UserId, ct))
        {
            await FlushGroupAsync(grouped, ct);
        }
    }

    /// <summary>Flushes a group through the account it resolves to, if there is one.</summary>
    private async Task FlushGroupAsync(GroupOwner group, CancellationToken ct)
    {
        if (await groups.AccountAsync(group, ct) is { } member)
        {
            await FlushOneAsync(member, ct);
        }
    }

    private async Task FlushOneAsync(Account account, CancellationToken ct)
    {
        // While any save could not be sent for being offline, playtime waits too.
        if (!(await queue.FlushAsync(account, null, ct)).Values.All(r => r.Status != SendStatus.Offline))
        {
            return;
        }
        await playtime.FlushAsync(account, ct);
    }
}
