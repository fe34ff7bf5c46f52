namespace ZaldeTro.Contracts;

/// <summary>One operation at a time: each RunAsync waits for the one before to finish.</summary>
public sealed class OneAtATime : IDisposable
{
    private readonly SemaphoreSlim _gate = new(1, 1);

    public bool IsBusy => _gate.CurrentCount == 0;

    public async Task<T> RunAsync<T>(Func<Task<T>> work, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct);
        try { return await work(); }
        finally { _gate.Release(); }
    }

    public Task RunAsync(Func<Task> work, CancellationToken ct = default)
        => RunAsync(async () => { await work(); return true; }, ct);

    /// <summary>Runs the work only when nothing else is running; false if something else is running so the work did not.</summary>
    public async Task<bool> TryRunAsync(Func<Task> work)
    {
        if (!await _gate.WaitAsync(0)) return false;
        try { await work(); return true; }
        finally { _gate.Release(); }
    }

    public void Dispose() => _gate.Dispose();
}
