using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>The value <see cref="NativeNavigationInstaller"/> observed before its first disable, kept for the next start to restore.</summary>
public sealed record NativeNavigationRecord(int? Prior);

/// <summary>One whole file holding the current record, <c>null</c> when there is none to restore.</summary>
public sealed class NativeNavigationRecordStore(AppDataPaths paths, AtomicJsonStore json)
{
    public Task<NativeNavigationRecord?> LoadAsync(CancellationToken ct)
        => json.ReadAsync<NativeNavigationRecord>(paths.NativeNavigationFile, ct);

    public Task SaveAsync(NativeNavigationRecord record, CancellationToken ct)
        => json.WriteAsync(paths.NativeNavigationFile, record, ct);

    public void Delete() => AtomicFile.Discard(paths.NativeNavigationFile);
}
