/*
 * Packs a game's save and moves the zip into the active location's backups folder. Packing
 * outcomes without a save pass straight through, and only IO or access errors while placing the
 * file become Failed.
 */
namespace ZaldeTro.Core;

/// <summary>
/// Keeps a copy of every save the toolbox backs up under the active data location.
/// </summary>
public sealed class SaveBackupService(DataLocation location, SavePacker packer, SaveWorkFolder work, IClock clock)
{
    public async Task<BackupOutcome> BackUpAsync(SaveContext context, CancellationToken ct)
    {
        var packed = await packer.PackAsync(context, ct);
        if (packed.Save is not { } save)
        {
            return packed.Outcome;
        }

        try
        {
            var active = await location.ActiveAsync(ct);
            var folder = active.BackupsFolder(context.ProfileId, context.Game.Id);
            Directory.CreateDirectory(folder);
            // Names the file by UTC time to the millisecond plus the first eight hash characters.
            var target = Path.Combine(folder,
                $"{clock.UtcNow:yyyyMMdd-HHmmss-fff}-{save.ContentHash[..8]}.zip");
            // When that name already exists, the zip is not moved and the call still reports Done.
            if (!File.Exists(target))
            {
                File.Move(save.ZipPath, target);
            }

            return BackupOutcome.Done;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return BackupOutcome.Failed;
        }
        finally
        {
            // Runs after any packed save, whether it was moved or not.
            work.Remove(save.ZipPath);
        }
    }
}
