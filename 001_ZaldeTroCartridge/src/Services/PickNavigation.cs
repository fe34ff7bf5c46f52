using ZaldeTro.Cartridge.Menu;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Screens;
using ZaldeTro.Core;

namespace ZaldeTro.Cartridge.Services;

/// <summary>How Profiles turns a picked profile into the screens it works through:
/// none, a sign-in prompt, the PIN pad.</summary>
public sealed class PickNavigation
{
    private readonly Navigator _navigator;
    private readonly QuickMenuViewModel _menu;

    public PickNavigation(Navigator navigator, QuickMenuViewModel menu)
    {
        _navigator = navigator;
        _menu = menu;
    }

    public Task OpenAsync(ProfileChoice choice, AccessStep step) => step switch
    {
        AccessStep.Play => FinishAsync(prompts: 0),
        AccessStep.SignIn => _navigator.PushAsync<SignInPromptViewModel>(choice),
        AccessStep.PinOnline or AccessStep.PinOffline => _navigator.PushAsync<PinScreenViewModel>(new PinPrompt(choice, step)),
        _ => Task.CompletedTask
    };

    /// <summary>Pops the prompts the run opened, then goes back to the page beneath,
    /// or to Home when there is none.</summary>
    public async Task FinishAsync(int prompts)
    {
        for (var i = 0; i < prompts; i++) await _navigator.BackAsync();
        if (_navigator.CanGoBack) await _navigator.BackAsync();
        else await _navigator.PushAsync<HomeViewModel>();
    }

    /// <summary>Backs out of the pending prompt alone.</summary>
    public Task DeclineAsync() => _navigator.BackAsync();

    public void OpenMenu() => _menu.Open();
}
