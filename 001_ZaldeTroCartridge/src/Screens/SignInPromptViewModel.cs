using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// The card has a profile selected here, but the server cannot sign in from this PC yet.
/// The only useful next step is to open Carl's Console.
/// </summary>
public sealed partial class SignInPromptViewModel : ScreenViewModel
{
    private readonly ProfileChoice _choice;
    private readonly KitOpener _kit;

    public SignInPromptViewModel(ProfileChoice choice, KitOpener kit)
    {
        _choice = choice;
        _kit = kit;
    }

    public string Title => "Sign in as " + _choice.Name;
    public string Text => _choice.Name
        + " has not signed in on this PC yet. Sign in with the server's login in Carl's Console "
        + "and choose a PIN. After that, this profile can play here.";

    public override System.Threading.Tasks.Task ActivateAsync()
    {
        FocusKey ??= "open-kit";
        return System.Threading.Tasks.Task.CompletedTask;
    }

    [RelayCommand]
    private System.Threading.Tasks.Task OpenKit() => _kit.OpenSignInAsync(_choice.ServerUrl);
}
