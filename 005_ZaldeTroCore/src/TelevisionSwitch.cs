namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

/// <summary>
/// Turns the display's television on when a game opens and off when it is closed.
/// It is off by default.
///
/// A failed switch is recorded in <see cref="Problem"/> rather than stopping the game opening or closing.
/// </summary>
public sealed class TelevisionSwitch
{
    private AccountStore accounts;
    private TelevisionApi api;
    private SettingsStore settings;
    private IDevicePlatform platform;

    public TelevisionSwitch(AccountStore accounts, TelevisionApi api, SettingsStore settings, IDevicePlatform platform)
    {
        this.accounts = accounts;
        this.api = api;
        this.settings = settings;
        this.platform = platform;
        Problem = string.Empty;
    }

    /// <summary>Why the last switch failed, or nothing when it worked.</summary>
    public string Problem { get; private set; }

    public async Task SwitchAsync(bool opening, string? displayId, CancellationToken ct)
    {
        var saved = await settings.LoadAsync(ct);

        if (opening ? !saved.Television.TurnOnWhenOpening : !saved.Television.TurnOffWhenClosing)
        {
            return;
        }

        var account = await accounts.GetCurrentAsync(ct);

        if (account is null)
        {
            Problem = TelevisionTexts.ControlTv;

            return;
        }

        var setting = saved.DisplayTelevisions.GetValueOrDefault(
            displayId ?? saved.CartridgeDisplay ?? PrimaryId()) ?? new DisplayTelevision();
        var entity = setting.Entity.Length == 0 ? null : setting.Entity;

        var result = opening
            ? await api.OnAsync(account, new TelevisionOnRequest(setting.Input, entity), ct)
            : await api.OffAsync(account, entity, ct);

        Problem = result.Error ?? string.Empty;
    }

    private string PrimaryId()
        => platform.Displays().FirstOrDefault(d => d.X == 0 && d.Y == 0)?.Id ?? string.Empty;
}
