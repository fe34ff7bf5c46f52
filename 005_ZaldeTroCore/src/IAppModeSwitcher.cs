namespace ZaldeTro.Core;

/// <summary>
/// How a screen hands itself to a game and takes itself back.
/// </summary>
public interface IAppModeSwitcher
{
    AppMode Mode { get; }

    Task EnterCartridgeAsync(LocalDisplay? on = null);

    Task LeaveCartridgeAsync();

    Task OpenKitAsync();
}
