/*
 * Builds the Home screen state each time the screen is activated. It loads up to five recent game
 * cards from the catalog and appends a fixed library entry. It then keeps or resets focus and
 * fills the hero fields from the focused entry. Select runs again whenever another shelf key is
 * hovered, and the commands push the game or library screen onto the navigator.
 */
using System.Collections.ObjectModel;
using Avalonia.Media;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using ZaldeTro.Ui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// The Home screen: a hero for the hovered game plus a horizontal shelf of recent games with a
/// trailing LIBRARY entry.
/// </summary>
public sealed partial class HomeViewModel : ScreenViewModel
{
    private const string LibraryKey = "library";

    private readonly GameCatalog catalog;
    private readonly Navigator navigator;
    private readonly IClock clock;

    [ObservableProperty] private string _eyebrow = string.Empty;
    [ObservableProperty] private string _heroTitle = string.Empty;
    [ObservableProperty] private string _description = string.Empty;
    [ObservableProperty] private string _message = string.Empty;
    [ObservableProperty] private string _clockText = string.Empty;
    [ObservableProperty] private IImage? _backdrop;

    public HomeViewModel(GameCatalog catalog, Navigator navigator, IClock clock)
    {
        this.catalog = catalog;
        this.navigator = navigator;
        this.clock = clock;
    }

    /// <summary>The shelf entries: recents first, then <c>LIBRARY</c>.</summary>
    public ObservableCollection<ShelfEntry> Entries { get; } = new();

    public override async Task ActivateAsync()
    {
        // Cleared first so that repeated activations rebuild the shelf instead of appending
        // duplicates.
        Entries.Clear();
        foreach (var card in await catalog.RecentAsync(OpenGameCommand, 5, Lifetime))
        {
            Entries.Add(new ShelfEntry(card.Id, card.Title, card.Cover, null, card.Open, card));
        }

        Entries.Add(new ShelfEntry(LibraryKey, "LIBRARY", null, "ui_library", OpenLibraryCommand, null));

        // Keeps the earlier focus if that key survived the reload, otherwise falls back to the
        // first entry. Entries[0] always exists because LIBRARY is always added.
        FocusKey = Entries.Any(e => e.Key == FocusKey) ? FocusKey : Entries[0].Key;
        RefreshClock();
        Select(FocusKey);
    }

    /// <summary>
    /// Converts UTC to local time with dot separators, so 14:05 local becomes "14.05".
    /// </summary>
    public void RefreshClock() => ClockText = clock.UtcNow.ToLocalTime().ToString("HH.mm");

    /// <summary>Drives the hero from whichever shelf item is hovered.</summary>
    public void Select(string key)
    {
        var entry = Entries.FirstOrDefault(e => e.Key == key);
        if (entry is null)
        {
            // An unknown key leaves the hero showing the previous entry.
            return;
        }

        // Game entries carry their GameCard as the parameter, while the library entry carries
        // null.
        var isGame = entry.Parameter is GameCard;
        Eyebrow = isGame ? "YOUR NEXT ADVENTURE" : "YOUR GAMES";
        HeroTitle = isGame ? entry.Title : "Library";
        Description = isGame ? string.Empty : "See all games in your library.";
        Backdrop = entry.Cover;
    }

    [RelayCommand]
    private Task OpenGameAsync(GameCard? card)
        => card is null ? Task.CompletedTask : navigator.PushAsync<GameViewModel>(card);

    [RelayCommand]
    private Task OpenLibraryAsync() => navigator.PushAsync<LibraryViewModel>();
}
