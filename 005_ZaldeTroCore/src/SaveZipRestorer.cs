using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Puts one saved version back into Ludusavi's backup, ready for a launch to restore into the
/// game. The current save is backed up first, so nothing is lost if the chosen version is
/// not the one wanted.
/// </summary>
public sealed class SaveZipRestorer
{
    private readonly SaveBackupService _backups;
    private readonly SaveArchive _archive;
    private readonly SaveWorkFolder _work;
    private readonly ILudusavi _ludusavi;

    public const string BackupFailed = "Your current save could not be backed up, so it was left as it is.";
    public const string Damaged = "The downloaded save did not match what the server has, so it was not used.";
    public const string NotRestored = "The save could not be put back. Your previous save was backed up.";

    public SaveZipRestorer(SaveBackupService backups, SaveArchive archive, SaveWorkFolder work, ILudusavi ludusavi)
    {
        _backups = backups;
        _archive = archive;
        _work = work;
        _ludusavi = ludusavi;
    }

    /// <summary>Restores the saves from a downloaded version zip, backing up the current one first.</summary>
    public async Task<RestoreResult> RestoreAsync(SaveContext context, string zipPath, string expectedSha256, CancellationToken ct)
    {
        var folder = _work.NewFolder();
        try
        {
            var actual = await FileHash.OfFileAsync(zipPath, ct);
            if (!FileHash.Same(actual, expectedSha256)) return RestoreResult.Fail(Damaged);
            await _archive.ExtractAsync(zipPath, folder, ct);
            var content = await _archive.ContentHashAsync(folder, ct);
            if (await _backups.BackUpAsync(context, ct) == BackupOutcome.Failed)
                return RestoreResult.Fail(BackupFailed);
            return await _ludusavi.RestoreAsync(context.Game, context.Source, folder, ct)
                ? RestoreResult.Ok(content)
                : RestoreResult.Fail(NotRestored);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            return RestoreResult.Fail(Damaged);
        }
        finally
        {
            _work.Remove(folder);
            _work.Remove(zipPath);
        }
    }
}
