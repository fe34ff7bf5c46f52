namespace ZaldeTro.Core;

/// <summary>
/// How this machine's own save set is doing — whether something is copying now, how far
/// it has got, and what's waiting for a holder to answer. UI tiles watch this.
///
/// <see cref="Changed"/> is synchronous: <see cref="Set"/> runs on whatever thread
/// calls it (the download loop, not the UI thread), so subscribers must keep their
/// handlers cheap and non-blocking and read <see cref="Current"/> on the UI thread.
/// </summary>
public sealed class SaveDownloadStatus
{
    /// <summary>The latest snapshot; idle until the first one is set.</summary>
    public DownloadSnapshot Current { get; private set; } = DownloadSnapshot.Idle;

    /// <summary>Something changed. Synchronous, may fire on any thread.</summary>
    public event Action? Changed;

    /// <summary>Replace the snapshot and tell anyone watching.</summary>
    public void Set(DownloadSnapshot snapshot)
    {
        Current = snapshot;
        Changed?.Invoke();
    }
}
