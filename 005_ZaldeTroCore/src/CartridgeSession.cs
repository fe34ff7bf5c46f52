using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The PC display the session puts the console on: the one asked for, else the one already in use,
/// else the one chosen in the settings.
/// </summary>
public sealed class CartridgeSession(SettingsStore settings, IDevicePlatform platform)
{
    private string? _displayId;

    public string? RequestedDisplayId => _displayId;

    public async Task<LocalDisplay?> ChooseAsync(LocalDisplay? on)
    {
        var chosen = on ?? Current() ?? await ChosenAsync();
        _displayId = chosen?.Id;
        return chosen;
    }

    public void Forget() => _displayId = null;

    private LocalDisplay? Current() => platform.Displays().FirstOrDefault(x => x.Id == _displayId);

    private async Task<LocalDisplay?> ChosenAsync()
    {
        var saved = await settings.LoadAsync(CancellationToken.None);
        var wanted = saved.CartridgeDisplay;
        return platform.Displays().FirstOrDefault(x => x.Id == wanted);
    }
}
