/*
 * Gets a game's current playthrough after sending its queued saves. If no current playthrough can
 * be ensured, it returns null without flushing. Otherwise it flushes the save queue and then asks
 * for the current playthrough again.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed class HubCatchUp
{
    private CurrentPlaythroughs current;

    private SaveQueue queue;

    public HubCatchUp(CurrentPlaythroughs current, SaveQueue queue)
    {
        this.current = current;
        this.queue = queue;
    }

    public async Task<PlaythroughInfo?> CurrentAsync(SaveContext context, CancellationToken ct)
    {
        if (await current.EnsureAsync(context.Account, context.Game.Id, ct) is null)
        {
            return null;
        }

        await queue.FlushAsync(context.Account, context.Game.Id, ct);
        return await current.EnsureAsync(context.Account, context.Game.Id, ct);
    }
}
