namespace ZaldeTro.Core;

/// <summary>
/// Whether this screen is showing the Selmenex's Console UI or has handed itself to a game.
/// </summary>
public enum AppMode
{
    Kit,
    Cartridge
}
