/*
 * The Games page's view model. It reads the game folders from settings, shows where saves are
 * kept, lists the installed games, and for the game opened fills a GameDetail with its program
 * choices, save folder, sync state, playthroughs and their versions. User actions go through
 * ActAsync. Each piece of work returns null or a problem text. Most actions write through a store
 * and then call RefreshAsync, which rebuilds the list and reads the open game again. Detail being
 * null is what puts the page back on the list.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaldeTro.Contracts;
using ZaldeTro.Core;

namespace ZaldeTro.Kit;

/// <summary>The Games page: the folders games are found in, where saves are kept, and each game's program, save folder and playthroughs.</summary>
public sealed partial class GamesViewModel : KitPage
{
    private readonly SettingsStore _settings;
    private readonly PcSettingsApplier _applier;
    private readonly DataLocation _location;
    private readonly DataLocationChanger _changer;
    private readonly InstalledGames _games;
    private readonly GameOverrideStore _overrides;
    private readonly ILudusavi _ludusavi;
    private readonly ProfileSelection _selection;
    private readonly SavesCatalog _catalog;
    private readonly UnsyncedNotice _unsynced;
    private readonly HubPlaythroughs _playthroughs;
    private readonly VersionRevertService _revert;
    private readonly KitFilePicker _picker;

    public GamesViewModel(SettingsStore settings, PcSettingsApplier applier, DataLocation location,
        DataLocationChanger changer, SaveDownloadStatus downloads, InstalledGames games, GameOverrideStore overrides,
        ILudusavi ludusavi, ProfileSelection selection, SavesCatalog catalog, UnsyncedNotice unsynced,
        HubPlaythroughs playthroughs, VersionRevertService revert, KitFilePicker picker)
    {
        _settings = settings;
        _applier = applier;
        _location = location;
        _changer = changer;
        _games = games;
        _overrides = overrides;
        _ludusavi = ludusavi;
        _selection = selection;
        _catalog = catalog;
        _unsynced = unsynced;
        _playthroughs = playthroughs;
        _revert = revert;
        _picker = picker;
        Downloads = SavesLocationText.Downloads(downloads.Current);
        // Downloads is bound to the view, so the new text is posted to the UI thread whatever
        // thread raises Changed.
        downloads.Changed += () => Dispatcher.UIThread.Post(() => Downloads = SavesLocationText.Downloads(downloads.Current));
    }

    public override string Title => "Games";

    public ObservableCollection<string> GameFolders { get; } = [];
    public ObservableCollection<GameRow> Games { get; } = [];

    [ObservableProperty] public partial string? SavesFolder { get; set; }
    [ObservableProperty] public partial string? SavesNote { get; set; }
    [ObservableProperty] public partial string Downloads { get; set; }

    /// <summary>The game opened from the list, or null while the list shows.</summary>
    [ObservableProperty] public partial GameDetail? Detail { get; set; }

    /// <summary>Runs one of the page's actions, with what the last one said cleared.</summary>
    private Task ActAsync(Func<Task<string?>> work) => RunAsync(() =>
    {
        // Cleared before the work starts, so a message from an earlier action does not stay beside
        // the result of this one.
        Status = null;
        return work();
    });

    protected override async Task<string?> LoadAsync()
    {
        // Settings are read again on every load, so after ChangeFoldersAsync the folder list shows
        // what was actually stored.
        var settings = await _settings.LoadAsync(Lifetime);
        GameFolders.Clear();
        foreach (var folder in settings.GameFolders) GameFolders.Add(folder);
        await ShowSavesFolderAsync();
        return await RefreshAsync();
    }

    // Game folders.

    [RelayCommand]
    private async Task ChooseGameFolderAsync()
    {
        if (await _picker.PickFolderAsync("Add a game folder") is { } folder) await AddGameFolderAsync(folder);
    }

    /// <summary>
    /// The duplicate check ignores case: adding "c:\games" when "C:\Games" is listed leaves the
    /// list as it was, though it is still written and reloaded.
    /// </summary>
    public Task AddGameFolderAsync(string folder) => ChangeFoldersAsync(
        all => all.Contains(folder, StringComparer.OrdinalIgnoreCase) ? all : [.. all, folder]);

    /// <summary>
    /// This compares with != and so is case-sensitive: only the exact string stored is removed.
    /// </summary>
    [RelayCommand]
    private Task RemoveGameFolderAsync(string folder) => ChangeFoldersAsync(all => [.. all.Where(f => f != folder)]);

    private Task ChangeFoldersAsync(Func<IReadOnlyList<string>, IReadOnlyList<string>> change) => ActAsync(async () =>
    {
        // The change is applied to the stored settings passed in, not to the page's GameFolders
        // copy, so the new list is built from what is saved.
        await _applier.ChangeAsync(s => s with { GameFolders = change(s.GameFolders) }, Lifetime);
        return await LoadAsync();
    });

    // The saves folder.

    [RelayCommand]
    private async Task ChooseSavesFolderAsync()
    {
        if (await _picker.PickFolderAsync("Choose where saves are kept") is { } folder) await MoveSavesAsync(folder);
    }

    [RelayCommand]
    private Task UseDefaultSavesFolderAsync() => MoveSavesAsync(null);

    /// <summary>Moves the saves to <paramref name="folder"/>, or back to the default for null.</summary>
    public Task MoveSavesAsync(string? folder) => ActAsync(async () =>
    {
        var change = await _changer.ChangeAsync(folder, Lifetime);
        // The folder shown is read again even when the move failed, so the page always shows where
        // saves really are.
        await ShowSavesFolderAsync();
        if (!change.IsOk) return change.Error;
        // Set after ActAsync has cleared Status, so this message is the one left showing.
        Status = SavesLocationText.Changed(change);
        return null;
    });

    private async Task ShowSavesFolderAsync()
    {
        var state = await _location.StateAsync(Lifetime);
        SavesFolder = state.Active.Root;
        SavesNote = SavesLocationText.Note(state);
    }

    // The games and one game's detail.

    [RelayCommand]
    private Task OpenAsync(GameRow row) => ActAsync(() => ShowAsync(row.Game));

    [RelayCommand]
    private void Back() => Detail = null;

    /// <summary>Lists the games again, and shows the open one again as it is now.</summary>
    private async Task<string?> RefreshAsync()
    {
        // The rows are rebuilt from a fresh listing rather than updated in place.
        var list = await _games.ListAsync(Lifetime);
        Games.Clear();
        foreach (var game in list) Games.Add(new GameRow(game));
        // The open game is matched by Id in the new list. If it is no longer listed, the detail
        // closes and the list shows.
        var open = Detail is { } detail ? list.FirstOrDefault(g => g.Id == detail.Game.Id) : null;
        if (open is null) Detail = null;
        return open is null ? null : await ShowAsync(open);
    }

    /// <summary>A game opened from the list shows at once; the one already open stays until it has been read again.</summary>
    private async Task<string?> ShowAsync(Game game)
    {
        // A fresh GameDetail is filled on each call. A different game shows at once and fills in
        // place. When the same game is already open, the old detail stays visible until the new
        // one is complete and swapped in at the last step.
        var detail = new GameDetail(game);
        if (Detail?.Game.Id != game.Id) Detail = detail;
        await FillAsync(detail);
        Detail = detail;
        return null;
    }

    private async Task FillAsync(GameDetail detail)
    {
        var game = detail.Game;
        // Candidates are shown relative to the game folder. SaveProgramAsync combines them with
        // the folder again to get full paths.
        detail.Programs = [.. ExecutableChooser.Candidates(game.Folder).Select(path => Path.GetRelativePath(game.Folder, path))];
        // SavedProgram keeps what is stored and Program is the editable choice; both start out the
        // same.
        detail.Program = detail.SavedProgram = GameProgram.Describe(game);
        detail.LaunchOptions = game.LaunchOptions;
        // Without Ludusavi no lookup is made and the folder is described as not installed.
        detail.SaveFolder = _ludusavi.IsAvailable
            ? SaveFolderDescription.Of(game, await _ludusavi.FindAsync(game, Lifetime))
            : SaveFolderDescription.NotInstalled;

        var account = await _selection.CurrentAccountAsync(Lifetime);
        // With nobody signed in only a local-only status is shown. Account and Context stay null,
        // so renaming, hiding and restoring all do nothing.
        if (account is null)
        {
            var alone = new SaveStatusInfo(SaveStatus.LocalOnly, null);
            (detail.SyncText, detail.SyncProblem) = (alone.Text, alone.Problem);
            return;
        }

        detail.Account = account;
        // Cached playthroughs are shown first, so the rows appear before the catalog load
        // finishes. They are replaced at the later ShowPlaythroughs call.
        if (await _catalog.LocalAsync(account.ProfileId, game, Lifetime) is { } cached) ShowPlaythroughs(detail, cached);
        var overview = await _catalog.LoadAsync(account.ProfileId, game, Lifetime);
        detail.Context = overview.Status.Context;
        (detail.SyncText, detail.SyncProblem) = (overview.Status.Text, overview.Status.Problem);
        detail.Unsynced = await _unsynced.TakeAsync(account.ProfileId, game.Id, Lifetime);
        detail.Notice = overview.Notice;
        detail.PlaythroughsError = overview.Error;
        // When the load gave no playthroughs, any cached rows stay on screen next to the error.
        if (overview.Playthroughs is not { } list) return;

        ShowPlaythroughs(detail, list);
        // Versions are fetched one playthrough after another. A failed fetch records its problem
        // but does not stop the others, and the last failure is the one shown.
        foreach (var row in detail.Playthroughs)
        {
            var versions = await _playthroughs.VersionsAsync(account, row.Info.Id, Lifetime);
            if (versions.Value is null) detail.PlaythroughsError = versions.Problem;
            // Newest revision first. CanRestore is fixed from whether a context existed when the
            // rows were filled.
            foreach (var version in (versions.Value ?? []).OrderByDescending(v => v.Revision))
                row.Versions.Add(new VersionRow(row, version, detail.Context is not null));
        }
    }

    private static void ShowPlaythroughs(GameDetail detail, GamePlaythroughs list)
    {
        // Clearing first lets the second call replace the cached rows instead of adding to them.
        detail.Playthroughs.Clear();
        foreach (var info in list.Playthroughs)
            detail.Playthroughs.Add(new PlaythroughRow(info, info.Id == list.CurrentId,
                PlaytimeText.Playthrough(info.LastPlayed, info.PlayedSeconds), BranchOrigin.Describe(info, list.Playthroughs)));
    }

    // The program.

    [RelayCommand]
    private Task SaveProgramAsync() => ActAsync(async () =>
    {
        if (Detail is not { } detail) return null;
        // An empty choice gives a null path, and IsChoosable decides on it. The path! below relies
        // on that check having passed.
        var path = detail.Program is null ? null : Path.GetFullPath(Path.Combine(detail.Game.Folder, detail.Program));
        if (!GameProgram.IsChoosable(detail.Game, path)) return "Choose a program inside the game's folder.";
        // Each store call returns null on success. The first problem text stops the chain, so
        // launch options are not saved if the program was refused, and the refresh runs only after
        // both calls succeed.
        return await _overrides.SetProgramAsync(detail.Game.Id, path!, Lifetime)
            ?? await _overrides.SetLaunchOptionsAsync(detail.Game.Id, detail.LaunchOptions, Lifetime)
            ?? await RefreshAsync();
    });

    [RelayCommand]
    private Task AutomaticProgramAsync() => ActAsync(async () => Detail is not { } detail ? null
        : await _overrides.SetProgramAsync(detail.Game.Id, detail.Game.AutomaticExecutable, Lifetime) ?? await RefreshAsync());

    // The save folder.

    [RelayCommand]
    private async Task ChooseSaveFolderAsync()
    {
        if (await _picker.PickFolderAsync("Choose the folder this game keeps its saves in") is { } folder)
            await SetSaveFolderAsync(folder);
    }

    [RelayCommand]
    private Task FindSaveFolderAsync() => SetSaveFolderAsync(null);

    /// <summary>Sets the open game's save folder, or leaves it to Ludusavi for null.</summary>
    public Task SetSaveFolderAsync(string? folder) => ActAsync(async () => Detail is not { } detail ? null
        : await _overrides.SetSaveFolderAsync(detail.Game.Id, folder, Lifetime) ?? await RefreshAsync());

    // Sync and playthroughs.

    [RelayCommand]
    private Task GotItAsync() => ActAsync(async () =>
    {
        if (Detail is not { Account: { } account } detail) return null;
        // After acknowledging, the notice is cleared on the detail directly; there is no refresh.
        await _catalog.AcknowledgeAsync(account.ProfileId, detail.Game, Lifetime);
        detail.Notice = null;
        return null;
    });

    [RelayCommand]
    private Task RenameAsync(PlaythroughRow row) => ActAsync(async () =>
    {
        if (Detail?.Account is not { } account) return null;
        // The name is trimmed before it is sent. On success the refresh rebuilds the rows, so the
        // row shows the name as stored.
        var renamed = await _playthroughs.RenameAsync(account, row.Info.Id, row.Name.Trim(), Lifetime);
        return renamed.IsOk ? await RefreshAsync() : renamed.Problem;
    });

    /// <summary>The first press arms the row; the second hides the playthrough.</summary>
    [RelayCommand]
    private Task HideAsync(PlaythroughRow row)
    {
        // The first press only arms the row and sends nothing. A refresh builds new rows, which
        // start unarmed.
        if (!row.HideArmed)
        {
            row.HideArmed = true;
            return Task.CompletedTask;
        }
        return ActAsync(async () =>
        {
            if (Detail?.Account is not { } account) return null;
            var hidden = await _playthroughs.HideAsync(account, row.Info.Id, Lifetime);
            return hidden.IsOk ? await RefreshAsync() : hidden.Problem;
        });
    }

    [RelayCommand]
    private Task RestoreAsync(VersionRow row) => ActAsync(async () =>
    {
        // With no sync context, the sync problem text is returned as the message. If no game is
        // open, that is null.
        if (Detail?.Context is not { } context) return Detail?.SyncProblem;
        var restored = await _revert.RestoreAsync(context, row.Playthrough.Info, row.Version, Lifetime);
        if (!restored.IsOk) return restored.Error;
        // RefreshAsync does not touch Status, so this message stays after the rows are rebuilt.
        Status = $"Version {row.Version.Revision} of {row.Playthrough.Info.Name} is the save on this PC now.";
        return await RefreshAsync();
    });
}

/// <summary>One game in the list, with its program as people see it.</summary>
public sealed record GameRow(Game Game)
{
    /// <summary>
    /// Worked out from the Game on every read; nothing is cached.
    /// </summary>
    public string Program => GameProgram.Describe(Game);
}

/// <summary>What the page shows about the game opened from the list.</summary>
public sealed partial class GameDetail(Game game) : ObservableObject
{
    public Game Game { get; } = game;

    /// <summary>The account the playthroughs were listed for; null when nobody is signed in.</summary>
    public Account? Account { get; set; }

    /// <summary>Where this game's saves sync to; null while they cannot, which keeps Restore off.</summary>
    public SaveContext? Context { get; set; }

    [ObservableProperty] public partial IReadOnlyList<string> Programs { get; set; } = [];
    [ObservableProperty] public partial string? Program { get; set; }
    [ObservableProperty] public partial string? SavedProgram { get; set; }
    [ObservableProperty] public partial string LaunchOptions { get; set; } = "";
    [ObservableProperty] public partial string? SaveFolder { get; set; }
    [ObservableProperty] public partial string? SyncText { get; set; }
    [ObservableProperty] public partial string? SyncProblem { get; set; }
    [ObservableProperty] public partial string? Unsynced { get; set; }
    [ObservableProperty] public partial string? Notice { get; set; }
    [ObservableProperty] public partial string? PlaythroughsError { get; set; }

    public ObservableCollection<PlaythroughRow> Playthroughs { get; } = [];
}

/// <summary>One playthrough: its name as edited, how far it has got, where it came from, and its versions.</summary>
public sealed partial class PlaythroughRow(PlaythroughInfo info, bool isCurrent, string played, string? origin) : ObservableObject
{
    public PlaythroughInfo Info { get; } = info;
    public bool IsCurrent { get; } = isCurrent;
    public string Played { get; } = played;
    public string? Origin { get; } = origin;

    /// <summary>
    /// Starts as the stored name and is edited by the view. RenameAsync sends it trimmed.
    /// </summary>
    [ObservableProperty] public partial string Name { get; set; } = info.Name;

    /// <summary>
    /// Changing HideArmed also raises a change for HideText, so the button label follows.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HideText))]
    public partial bool HideArmed { get; set; }

    public string HideText => HideArmed ? "Press again to hide" : "Hide";

    public ObservableCollection<VersionRow> Versions { get; } = [];
}

/// <summary>One version of a playthrough, and whether it can be put back now.</summary>
public sealed record VersionRow(PlaythroughRow Playthrough, PlaythroughVersion Version, bool CanRestore)
{
    /// <summary>
    /// CreatedAt is converted to local time and formatted with the invariant culture. The month
    /// therefore shows as an English abbreviation in the pattern "d MMM yyyy HH:mm", followed by
    /// the device.
    /// </summary>
    public string Text => $"Version {Version.Revision} · "
        + Version.CreatedAt.ToLocalTime().ToString("d MMM yyyy HH:mm", CultureInfo.InvariantCulture) + " · " + Version.Device;
}
