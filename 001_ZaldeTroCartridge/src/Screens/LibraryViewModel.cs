/*
 * Builds the 10-foot game grid's list. Activation loads the catalog into a private snapshot, and
 * each later change to the search text filters that snapshot again. Filter passes the snapshot,
 * the search text and the bound Games collection to GameListText.Filter, then copies back the
 * empty-state texts and the count. Opening a card pushes the game screen for it.
 */
using System.Collections.ObjectModel;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// The 10-foot game grid.
/// Loads the catalog on activation and filters it by the search text.
/// </summary>
public sealed partial class LibraryViewModel : ScreenViewModel
{
    private readonly GameCatalog _catalog;
    private readonly Navigator _navigator;

    /// <summary>
    /// This starts empty, so a search before activation filters nothing.
    /// </summary>
    private IReadOnlyList<GameCard> _all = Array.Empty<GameCard>();

    [ObservableProperty]
    private string _search = string.Empty;

    [ObservableProperty]
    private string _emptyTitle = string.Empty;

    [ObservableProperty]
    private string _emptyText = string.Empty;

    [ObservableProperty]
    private string _count = string.Empty;

    public LibraryViewModel(GameCatalog catalog, Navigator navigator)
    {
        _catalog = catalog;
        _navigator = navigator;
    }

    public ObservableCollection<GameCard> Games { get; } = new();

    public bool IsEmpty => Games.Count == 0;

    public override async Task ActivateAsync()
    {
        _all = await _catalog.LoadAsync(OpenCommand, Lifetime);
        Filter();

        if (FocusKey is null)
        {
            // Focus goes to the first card, or to the search box when nothing matches. A focus key
            // that is already set is kept.
            FocusKey = Games.FirstOrDefault()?.Id ?? "search";
        }
    }

    partial void OnSearchChanged(string value) => Filter();

    private void Filter()
    {
        var (emptyTitle, emptyText, count) = GameListText.Filter(_all, g => g.Title, Search, Games);
        EmptyTitle = emptyTitle;
        EmptyText = emptyText;
        Count = count;
        // IsEmpty is computed and raises no notification of its own, so it is raised here after
        // each filter.
        OnPropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// A null card completes without navigating.
    /// </summary>
    [RelayCommand]
    private Task OpenAsync(GameCard? card) =>
        card is null
            ? Task.CompletedTask
            : _navigator.PushAsync<GameViewModel>(card);
}
