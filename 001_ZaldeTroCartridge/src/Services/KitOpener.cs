using ZaldeTro.Core;

namespace ZaldeTro.Cartridge.Services;

/// <summary>Begins a kit sign-in and switches the app over to the kit.</summary>
public sealed class KitOpener
{
    private readonly IAppModeSwitcher _mode;
    private readonly IKitSignIn _signIn;

    public KitOpener(IAppModeSwitcher mode, IKitSignIn signIn)
    {
        _mode = mode;
        _signIn = signIn;
    }

    public async Task OpenSignInAsync(string? serverUrl)
    {
        _signIn.Begin(serverUrl);
        await _mode.OpenKitAsync();
    }

}
