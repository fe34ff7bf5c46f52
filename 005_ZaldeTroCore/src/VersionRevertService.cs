/*
 * Restores a chosen version by first switching the entity to the target playthrough, then listing
 * that playthrough's versions, then writing the chosen version into the local game folder, and
 * finally uploading the result. Each step returns a failure and stops the chain; only a failed
 * upload leaves the restored files on this PC.
 */
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Moves an entity to a chosen playthrough, then puts back one of its saves. Shared by the version view and the multiplayer one.</summary>
public sealed class VersionRevertService(
    PlaythroughSwitcher switcher,
    IPlaythroughClient client,
    VersionToLocalRestorer restorer,
    SaveUploader uploader)
{
    public async Task<SaveActionResult> RestoreAsync(
        SaveContext context, PlaythroughInfo playthrough, PlaythroughVersion version, CancellationToken ct)
    {
        var switched = await switcher.SelectAsync(context, playthrough.Id, ct);
        if (!switched.IsOk) return switched;

        var listed = await client.VersionsAsync(context.Account, playthrough.Id, ct);
        if (listed.Value is not { Length: > 0 } all) return SaveActionResult.Fail(listed.Problem);

        var restored = await restorer.RestoreAsync(context, playthrough.Id, version, ct);
        if (!restored.IsDone) return SaveActionResult.Fail(restored.Error ?? SaveZipRestorer.NotRestored);

        // The plan takes the highest listed revision, so for listed revisions 1, 2 and 5 it
        // carries 5, whichever version was restored.
        var newest = new UploadPlan(playthrough.Id, playthrough.Name, all.Max(v => v.Revision), true);
        var outcome = await uploader.UploadAsync(context, newest, ct);
        return outcome == UploadOutcome.Uploaded
            ? SaveActionResult.Ok
            : SaveActionResult.Fail("The restored save is on this PC and will be uploaded when the server is back.");
    }
}
