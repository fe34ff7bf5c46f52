using ZaldeTro.Core;
using ZaldeTro.Cartridge.Menu;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Services;

/// <summary>The profile well on Home's bottom bar: the seated profile's initials over
/// a strip of the rest, and a click that changes profile.</summary>
public sealed partial class ProfileSwitcher : ObservableObject
{
    private readonly PlayerRoster _players;
    private readonly QuickMenuViewModel _menu;

    public ProfileSwitcher(PlayerRoster players, QuickMenuViewModel menu)
    {
        _players = players;
        _menu = menu;
        players.Changed += () => OnPropertyChanged(string.Empty);
    }

    /// <summary>Raised when change profile is pressed.</summary>
    public event Func<Task>? ChangeRequested;

    /// <summary>The seated profile's initials.</summary>
    public string Initial => AvatarInitial.Of(_players.Host?.Name);

    /// <summary>The initials of every other seated player.</summary>
    public IReadOnlyList<string> Others => _players.Players.Skip(1).Select(p => AvatarInitial.Of(p.Profile.Name)).ToList();

    [RelayCommand]
    private Task ChangeProfileAsync() => ChangeRequested?.Invoke() ?? Task.CompletedTask;

    [RelayCommand]
    private void OpenMenu() => _menu.Open();
}
