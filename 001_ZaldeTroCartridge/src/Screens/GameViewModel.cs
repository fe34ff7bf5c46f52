/*
 * Backs a game's page. On activation it asks the runner whether the game is running, fills the
 * playtime labels, then starts loading save info without awaiting it and stores that task in
 * SavesLoading. Play either starts a run and, once it ends, reloads the labels and save info, or
 * asks the runner to continue or explain. Derived flags refresh through the change notifications
 * on their source properties.
 */
using System.Diagnostics.CodeAnalysis;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// A game's own page — a sub-screen of the launcher. Shows its playtime
/// summary (last played, total playtime and the recorded playthrough),
/// launches it, and takes content acknowledgements.
/// </summary>
public sealed partial class GameViewModel : ScreenViewModel
{
    private readonly GameCard _card;
    private readonly GameSessionRunner _runner;
    private readonly GamePageData _page;
    private readonly Navigator _navigator;

    /// <summary>
    /// PlayLabel and HasError are computed from Error, so they are re-raised whenever it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlayLabel), nameof(HasError))]
    public partial string? Error { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PlayLabel))]
    public partial bool IsRunning { get; set; }

    [ObservableProperty] public partial string LastPlayed { get; set; }
    [ObservableProperty] public partial string TotalPlaytime { get; set; }
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasPlaythrough))]
    public partial string Playthrough { get; set; }

    /// <summary>
    /// Playthrough is set to empty in the constructor and whenever a load finds none, so it is
    /// never null here.
    /// </summary>
    public bool HasPlaythrough => Playthrough.Length > 0;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasSaveLine))]
    public partial string? SaveLine { get; set; }
    public bool HasSaveLine => SaveLine is not null;
    [ObservableProperty] public partial bool CanOpenSaves { get; set; }

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(HasNotice))]
    public partial string? Notice { get; set; }
    public bool HasNotice => Notice is not null;

    /// <summary>The saves page's own load — observable by tests.</summary>
    public Task SavesLoading { get; private set; } = Task.CompletedTask;

    public GameViewModel(GameCard card, GameSessionRunner runner, GamePageData data, Navigator navigator)
    {
        _card = card;
        _runner = runner;
        _page = data;
        _navigator = navigator;
        LastPlayed = string.Empty;
        TotalPlaytime = string.Empty;
        Playthrough = string.Empty;
    }

    public string Title => _card.Title;
    public GameCard Card => _card;
    public bool HasError => Error is not null;
    public string PlayLabel => PlayStateText.Label(IsRunning, Error);

    /// <summary>
    /// Concurrent execution lets Play be pressed again while a run is still awaited, which then
    /// takes the IsRunning branch.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task PlayAsync()
    {
        if (IsRunning)
        {
            var message = await _runner.ContinueOrExplainAsync(_card.Game, Title, Lifetime);
            // A null message keeps the existing error instead of clearing it.
            Error = message ?? Error;
            return;
        }

        // Clearing Error and setting IsRunning before the await lets PlayLabel show the running
        // state for the whole run.
        Error = null;
        IsRunning = true;
        var run = await _runner.RunAsync(_card.Game, Lifetime);
        IsRunning = false;
        // A null run result clears the error.
        Error = run?.Error;
        await RefreshAsync();
        RequestFocus("play");
        // Not awaited, so Play completes before save info arrives; tests can await SavesLoading.
        SavesLoading = LoadSavesAsync();
    }

    [RelayCommand]
    private async Task AcknowledgeAsync()
    {
        await _page.AcknowledgeAsync(_card.Game, Lifetime);
        Notice = null;
        RequestFocus("play");
    }

    [RelayCommand]
    private Task OpenSavesAsync() => _navigator.PushAsync<SavesViewModel>(_card);

    public override async Task ActivateAsync()
    {
        IsRunning = await _runner.IsRunningAsync(_card.Game, Lifetime);
        await RefreshAsync();
        // An existing focus key is kept; "play" is only the default.
        FocusKey ??= "play";
        SavesLoading = LoadSavesAsync();
    }

    // One lookup serves both labels.
    private async Task RefreshAsync()
    {
        var play = await _page.PlayAsync(_card.Game, Lifetime);
        LastPlayed = PlaytimeText.LastPlayed(play);
        TotalPlaytime = PlaytimeText.Total(play);
    }

    private async Task LoadSavesAsync()
    {
        var info = await _page.LoadAsync(_card.Game, Lifetime);
        Playthrough = info.Playthrough ?? string.Empty;
        SaveLine = info.SaveLine;
        CanOpenSaves = info.CanOpenSaves;
        Notice = info.Notice;
    }
}
