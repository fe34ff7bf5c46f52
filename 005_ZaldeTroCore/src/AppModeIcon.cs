namespace ZaldeTro.Core;

/// <summary>
/// Which .ico file goes with each app mode.
/// </summary>
public static class AppModeIcon
{
    public static string FileFor(AppMode mode) => mode switch
    {
        AppMode.Cartridge => "zaldetro-cartridge.ico",
        _ => "zaldetro.ico",
    };
}
