using System.Threading.Tasks;
using ZaldeTro.Cartridge.Menu;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Screens;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZaldeTro.Cartridge;

/// <summary>
/// Root view model: holds navigation and the quick-menu overlay.
/// </summary>
public sealed class MainViewModel : ObservableObject
{
    private readonly Navigator _navigator;

    /// <summary>
    /// Initializes a new instance of the <see cref="MainViewModel"/> class.
    /// </summary>
    public MainViewModel(Navigator navigator, QuickMenuViewModel menu)
    {
        _navigator = navigator;
        Menu = menu;

        navigator.PropertyChanged += (_, _) => OnPropertyChanged(string.Empty);
    }

    /// <summary>Gets the quick menu overlay.</summary>
    public QuickMenuViewModel Menu { get; }

    /// <summary>Gets the currently shown screen.</summary>
    public ScreenViewModel? Current => _navigator.Current;

    /// <summary>Shows the initial screen stack.</summary>
    public async Task StartAsync()
    {
        await _navigator.PushAsync<ProfilesViewModel>();

        // Skip the picker when only one account exists.
        if (_navigator.Top is ProfilesViewModel profiles)
        {
            await profiles.SelectOnlyAccountAsync();
        }

        _navigator.ShowTop();
    }
}
