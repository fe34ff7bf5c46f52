/*
 * Reads and edits the per-game overrides file. Each setter changes one field of a game's entry
 * through a single update. It returns null on success, or NotSaved on an IO or access error.
 */
using System.IO;

namespace ZaldeTro.Core;

// The player's fixes, one entry per game.
public sealed class GameOverrideStore(AppDataPaths paths, AtomicJsonStore json)
{
    public const string NotSaved = "Could not save. Try again.";

    public async Task<IReadOnlyDictionary<string, GameOverride>> GetAsync(CancellationToken ct) =>
        await json.ReadAsync<Dictionary<string, GameOverride>>(paths.GameOverridesFile, ct)
        ?? new Dictionary<string, GameOverride>();

    public Task<string?> SetProgramAsync(string gameId, string executable, CancellationToken ct) =>
        ChangeAsync(gameId, o => o with { Executable = executable }, ct);

    /// <summary>
    /// Trimmed so whitespace-only input counts as empty and can let the entry be dropped.
    /// </summary>
    public Task<string?> SetLaunchOptionsAsync(string gameId, string options, CancellationToken ct) =>
        ChangeAsync(gameId, o => o with { LaunchOptions = options.Trim() }, ct);

    public Task<string?> SetSaveFolderAsync(string gameId, string? folder, CancellationToken ct) =>
        ChangeAsync(gameId, o => o with { SaveFolder = folder }, ct);

    private async Task<string?> ChangeAsync(string gameId, Func<GameOverride, GameOverride> change,
        CancellationToken ct)
    {
        try
        {
            await json.UpdateAsync(paths.GameOverridesFile, new Dictionary<string, GameOverride>(), all =>
            {
                // A game with no entry starts from a blank override; an entry left with nothing
                // set is removed, so clearing every field leaves no stale key.
                var updated = change(all.GetValueOrDefault(gameId) ?? new());
                if (updated.IsEmpty) all.Remove(gameId);
                else all[gameId] = updated;
                return all;
            }, ct);
            return null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return NotSaved;
        }
    }
}
