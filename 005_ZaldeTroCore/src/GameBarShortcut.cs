using System.Threading;
using System.Threading.Tasks;

namespace ZaldeTro.Core;

/// <summary>Owns the Game Bar shortcut setting and the record needed to restore it.</summary>
public sealed class GameBarShortcut(IGameBarSetting setting, AtomicJsonStore json, AppDataPaths paths)
{
    /// <summary>Records and changes the registry state of the Game Bar shortcut that was observed.</summary>
    public async Task TakeOverAsync(CancellationToken ct)
    {
        var state = await json.ReadAsync<GameBarState>(paths.GameBarFile, ct);
        var original = setting.Read();
        if (state is { Taken: true } && original == 0) return;
        await json.WriteAsync(paths.GameBarFile, new GameBarState(true, original), ct);
        setting.Write(0);
    }

    /// <summary>Restores the Game Bar shortcut and records that the console no longer owns it.</summary>
    public async Task RestoreAsync(CancellationToken ct)
    {
        var state = await json.ReadAsync<GameBarState>(paths.GameBarFile, ct);
        if (state is not { Taken: true }) return;
        if (state.OriginalValue is { } value) setting.Write(value); else setting.Delete();
        await json.WriteAsync(paths.GameBarFile, state with { Taken = false }, ct);
    }
}

/// <summary>Stored record that the console changed the shortcut, with the value it found.</summary>
public sealed record GameBarState(bool Taken, int? OriginalValue);
