using ZaldeTro.Cartridge.Menu;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Screens;
using ZaldeTro.Core;

namespace ZaldeTro.Cartridge.Services;

/// <summary>The screens of the shared profile turn: starting one opens Profiles, and
/// abandoning one walks back off the screens it opened.</summary>
public sealed class TurnScreens
{
    private readonly Navigator _navigator;
    private readonly PadTurns _turns;
    private readonly QuickMenuViewModel _menu;

    public TurnScreens(Navigator navigator, PadTurns turns, QuickMenuViewModel menu)
    {
        _navigator = navigator;
        _turns = turns;
        _menu = menu;
    }

    /// <summary>Begins the next turn and opens Profiles unless it is already showing.
    /// With no screen, navigation busy, the menu open or no turn to begin, nothing starts.</summary>
    public async Task StartNextAsync()
    {
        if (_navigator.Current is null || _navigator.IsBusy || _menu.IsOpen || !_turns.CanBegin) return;
        var overProfiles = _navigator.Current is ProfilesViewModel;
        _turns.Begin();
        if (!overProfiles) await _navigator.PushAsync<ProfilesViewModel>();
    }

    /// <summary>Pops every PIN screen and sign-in prompt on top, then Profiles when a
    /// page lies beneath it.</summary>
    public async Task AbandonAsync()
    {
        while (_navigator.Current is PinScreenViewModel or SignInPromptViewModel && _navigator.CanGoBack)
            await _navigator.BackAsync();
        if (_navigator.Current is ProfilesViewModel && _navigator.CanGoBack)
            await _navigator.BackAsync();
    }
}
