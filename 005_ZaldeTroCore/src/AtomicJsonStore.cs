/*
 * Reads and writes JSON files and lets only one operation at a time touch a given file. Each
 * public call first takes a one-slot semaphore keyed by the file's full path, compared
 * case-insensitively, and then reads or writes without further locking. Writes go through
 * AtomicFile. UpdateAsync holds one turn across its read, change and write, so another call on
 * this instance can't write the same file between them.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public sealed class AtomicJsonStore
{
    private static readonly JsonSerializerOptions Options =
        new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>
    /// Holds one gate per normalized path. Entries are never removed, so the map grows with each
    /// distinct file touched.
    /// </summary>
    private readonly ConcurrentDictionary<string, SemaphoreSlim> _gates =
        new(StringComparer.OrdinalIgnoreCase);

    public async Task WriteAsync<T>(string path, T value, CancellationToken ct)
    {
        using var turn = await TakeTurnAsync(path, ct);
        await WriteNowAsync(path, value, ct);
    }

    public async Task<T?> ReadAsync<T>(string path, CancellationToken ct)
    {
        using var turn = await TakeTurnAsync(path, ct);
        return await ReadNowAsync<T>(path, ct);
    }

    public async Task UpdateAsync<T>(string path, T empty, Func<T, T?> change, CancellationToken ct)
        where T : class
    {
        using var turn = await TakeTurnAsync(path, ct);
        // A missing file gives the change the empty value. A null result from change skips the
        // write and leaves the file as it was.
        if (change(await ReadNowAsync<T>(path, ct) ?? empty) is { } next)
            await WriteNowAsync(path, next, ct);
    }

    private static Task WriteNowAsync<T>(string path, T value, CancellationToken ct) =>
        AtomicFile.WriteAsync(path, stream => JsonSerializer.SerializeAsync(stream, value, Options, ct), true, ct);

    private static async Task<T?> ReadNowAsync<T>(string path, CancellationToken ct)
    {
        // An absent file yields default (null for reference types) instead of throwing.
        if (!File.Exists(path)) return default;
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        return await JsonSerializer.DeserializeAsync<T>(stream, Options, ct);
    }

    private async Task<Turn> TakeTurnAsync(string path, CancellationToken ct)
    {
        var gate = _gates.GetOrAdd(Path.GetFullPath(path), static _ => new SemaphoreSlim(1, 1));
        // If ct cancels during the wait, the wait throws before a Turn exists, so no release
        // happens for a slot never taken.
        await gate.WaitAsync(ct);
        return new Turn(gate);
    }

    /// <summary>
    /// Dispose releases the gate. Each public method's using statement makes this happen even when
    /// the read or write throws.
    /// </summary>
    private sealed class Turn(SemaphoreSlim gate) : IDisposable
    {
        public void Dispose() => gate.Release();
    }
}
