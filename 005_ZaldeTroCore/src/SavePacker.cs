using ZaldeTro.Core;
using System.IO;

namespace ZaldeTro.Core;

/// <summary>One save's copy of an adapter's output, as a zip to upload and a content
/// hash for knowing "the same" later.</summary>
public record PackedSave(string ZipPath, string Sha256, string ContentHash);

/// <summary>How packing went, with the save when it worked.</summary>
public record PackResult(BackupOutcome Outcome, PackedSave? Save);

/// <summary>Back up with one adapter and put the result in one zip. The adapter says nothing
/// about zips.</summary>
public sealed class SavePacker
{
    private readonly ILudusavi _ludusavi;
    private readonly SaveArchive _archive;
    private readonly SaveWorkFolder _work;

    public SavePacker(ILudusavi ludusavi, SaveArchive archive, SaveWorkFolder work)
    {
        _ludusavi = ludusavi;
        _archive = archive;
        _work = work;
    }

    public async Task<PackResult> PackAsync(SaveContext context, CancellationToken ct)
    {
        var folder = _work.NewFolder();
        var zip = _work.NewFile(".zip");
        try
        {
            var outcome = await _ludusavi.BackupAsync(
                context.Game, context.Source, folder, ct);
            if (outcome != BackupOutcome.Done)
                return new PackResult(outcome, null);
            var sha = await _archive.ZipAsync(folder, zip, ct);
            var hash = await _archive.ContentHashAsync(folder, ct);
            return new PackResult(BackupOutcome.Done, new PackedSave(zip, sha, hash));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A file that is still held open fails the read; no zip means no push.
            _work.Remove(zip);
            return new PackResult(BackupOutcome.Failed, null);
        }
        finally { _work.Remove(folder); }
    }
}
