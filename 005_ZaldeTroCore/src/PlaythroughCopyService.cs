using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Copies a playthrough's save across platforms and switches the game onto it.
/// </summary>
public sealed class PlaythroughCopyService(IHouseholdClient client, PlaythroughSwitcher switcher)
{
    public const string NeedsSession = "Sign in online with the PIN to copy saves.";

    public async Task<SaveActionResult> CopyAsync(SaveContext target, CopySelection pick, CancellationToken ct)
    {
        var created = await client.CopyAsync(target.Account, pick.Source.Id, pick.Name, ct);
        if (created.Value is not { } info)
        {
            return SaveActionResult.Fail(created.Error == AccountApi.SignInAgain ? NeedsSession : created.Problem);
        }

        return await switcher.SwitchAsync(target, info.Id, ct);
    }

    /// <summary>Branches off one of this game's own playthroughs.</summary>
    public Task<SaveActionResult> CopyOwnAsync(SaveContext target, Guid sourceId, CancellationToken ct) =>
        switcher.CopyAsync(target, sourceId, ct);
}
