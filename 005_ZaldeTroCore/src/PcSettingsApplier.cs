using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// Applies <see cref="AppSettings"/> to the running PC host: the keep-running and Game Bar flags here, native navigation through
/// <see cref="ControllerFeatures"/>.
/// </summary>
/// <remarks>
/// Autostart is asked for by the layout over the device socket (<c>pc-settings/autostart</c>), handled by
/// <see cref="PcServices"/>.
/// </remarks>
public sealed class PcSettingsApplier(SettingsStore settings, AutostartService autostart,
    GameBarShortcut gameBar, ControllerFeatures features)
{
    public bool RunInBackground { get; private set; } = true;

    public async Task ChangeAsync(Func<AppSettings, AppSettings> change, CancellationToken ct)
    {
        await settings.UpdateAsync(change, ct);
        await ApplyAsync(ct);
    }

    public async Task SetAutostartAsync(bool enabled, CancellationToken ct)
    {
        var current = await settings.LoadAsync(ct);
        autostart.Set(enabled, current.OpenCartridgeAtStartup);
    }

    public async Task ApplyAsync(CancellationToken ct)
    {
        var current = await settings.LoadAsync(ct);
        RunInBackground = current.RunInBackground;
        autostart.MigrateOldValue();
        features.Apply(current);
        if (autostart.IsEnabled)
        {
            autostart.Set(true, current.OpenCartridgeAtStartup);
        }

        if (current.OpenCartridgeWithGuide)
        {
            await gameBar.TakeOverAsync(ct);
        }
        else
        {
            await gameBar.RestoreAsync(ct);
        }
    }

    /// <summary>Puts the Game Bar shortcut back, so quitting Carl's Console never leaves Game Bar stranded.</summary>
    public Task ReleaseAsync(CancellationToken ct) => gameBar.RestoreAsync(ct);
}
