/*
 * Shows and edits this PC's settings as rows that each keep a shown value and a saved one.
 * LoadAsync fills the rows from the settings store, the autostart service, the display list and
 * the TV players, building one DisplayBlock per display. SaveAsync hands Edited to the applier,
 * which folds the rows into the stored AppSettings, then reloads so every saved value matches the
 * store. All work goes through KitPage.RunAsync, so only one load or save runs at a time and its
 * result or failure becomes Error.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZaldeTro.Core;

namespace ZaldeTro.Kit;

/// <summary>This PC's settings: start-up, the controller, the Cartridge, the TV and each display, saved together.</summary>
public sealed partial class SettingsViewModel : KitPage
{
    /// <summary>
    /// Each choice pairs the stored value with its label; the view binds labels and SelectRow maps
    /// them back to values.
    /// </summary>
    private static readonly Choice[] Layouts =
    [
        new(LayoutChoice.Extend, "Extend onto the Cartridge display"),
        new(LayoutChoice.Duplicate, "Show the same on every display"),
        new(LayoutChoice.CartridgeOnly, "Only the Cartridge display"),
        new(LayoutChoice.PcOnly, "Only the PC display"),
        new(LayoutChoice.Keep, "Leave the displays as they are"),
    ];

    private static readonly Choice[] Modes =
    [
        new(WindowModes.Fullscreen, "Full screen"),
        new(WindowModes.Borderless, "Borderless, the size of the display"),
        new(WindowModes.Windowed, "In a window"),
    ];

    private readonly SettingsStore _settings;
    private readonly PcSettingsApplier _applier;
    private readonly AutostartService _autostart;
    private readonly DisplayCatalog _displays;
    private readonly TelevisionChoiceSource _televisions;
    private readonly TelevisionApi _television;
    private readonly AccountStore _accounts;

    public SettingsViewModel(SettingsStore settings, PcSettingsApplier applier, AutostartService autostart,
        DisplayCatalog displays, TelevisionChoiceSource televisions, TelevisionApi television, AccountStore accounts)
    {
        _settings = settings;
        _applier = applier;
        _autostart = autostart;
        _displays = displays;
        _televisions = televisions;
        _television = television;
        _accounts = accounts;
    }

    public override string Title => "Settings";

    [ObservableProperty] public partial string? Query { get; set; }
    [ObservableProperty] public partial bool CanStartWithSystem { get; set; }
    [ObservableProperty] public partial string? TelevisionStatus { get; set; }
    [ObservableProperty] public partial IReadOnlyList<DisplayBlock> Displays { get; set; } = [];

    public SwitchRow StartWithSystem { get; } = new();
    public SwitchRow OpenAtStart { get; } = new();
    public SwitchRow RunInBackground { get; } = new();
    public SwitchRow GuideOpens { get; } = new();
    public SwitchRow ControlWindows { get; } = new();
    public SwitchRow ReturnAfterGame { get; } = new();
    public SwitchRow TvOn { get; } = new();
    public SwitchRow TvOff { get; } = new();
    public SelectRow CartridgeDisplay { get; } = new();
    public SelectRow OnOpen { get; } = new();
    public SelectRow OnOpenWithoutPc { get; } = new();
    public SelectRow OnClose { get; } = new();
    public SelectRow WindowMode { get; } = new();

    protected override async Task<string?> LoadAsync()
    {
        // Lifetime is cancelled when the page is left; the resulting OperationCanceledException is
        // swallowed by RunAsync and leaves no error.
        var s = await _settings.LoadAsync(Lifetime);
        CanStartWithSystem = _autostart.CanEnable;
        // Starting with the system is read from the autostart service rather than the stored
        // settings, which is why saving handles it with its own call.
        StartWithSystem.Load(_autostart.IsEnabled);
        OpenAtStart.Load(s.OpenCartridgeAtStartup);
        RunInBackground.Load(s.RunInBackground);
        GuideOpens.Load(s.OpenCartridgeWithGuide);
        ControlWindows.Load(s.ControlWindowsWithController);
        ReturnAfterGame.Load(s.ReturnToCartridgeAfterGame);
        TvOn.Load(s.Television.TurnOnWhenOpening);
        TvOff.Load(s.Television.TurnOffWhenClosing);
        OnOpen.Load(Layouts, s.Display.OnOpen);
        OnOpenWithoutPc.Load(Layouts, s.Display.OnOpenWithoutPcDisplay);
        OnClose.Load(Layouts, s.Display.OnClose);
        WindowMode.Load(Modes, s.Display.WindowMode);

        var displays = await _displays.ListAsync(Lifetime);
        // A saved display id that is not in the current list is still offered, under its id as
        // label, by SelectRow.Load.
        CartridgeDisplay.Load(displays.Select(d => new Choice(d.Id, d.Label)), s.CartridgeDisplay);

        var players = await _televisions.PlayersAsync(Lifetime);
        // The first choice has an empty value under the no-TV label, so an empty value means no TV
        // for that display.
        var tvs = new[] { new Choice("", TelevisionTexts.NoTv) }.Concat(players.Players.Select(p => new Choice(p.Id, p.Name))).ToList();
        // Notes from the player list and each display's input list are gathered, then joined into
        // Status with empty notes dropped and repeats shown once.
        var notes = new List<string> { players.Note };
        var blocks = new List<DisplayBlock>();
        foreach (var display in displays)
        {
            // ReloadInputs becomes the block's TV-changed callback. Loading the TV row below
            // raises it, but LoadAsync only runs inside RunAsync, so IsBusy is true and that call
            // is turned away; the inputs are filled explicitly on the next line instead.
            var block = new DisplayBlock(display, s.DisplayNames.GetValueOrDefault(display.Id) ?? "", ReloadInputs);
            var tv = s.DisplayTelevisions.GetValueOrDefault(display.Id) ?? new DisplayTelevision();
            block.Tv.Load(tvs, tv.Entity);
            // The stored input is passed as both current and saved, so the input row opens on what
            // was saved.
            notes.Add(await FillInputsAsync(block, tv.Input, tv.Input));
            blocks.Add(block);
        }
        Displays = blocks;
        Status = string.Join(" ", notes.Where(n => n.Length > 0).Distinct());
        TelevisionStatus = await TelevisionStatusAsync();
        // A finished load clears Error; failures reach it only as exceptions caught by RunAsync.
        return null;
    }

    /// <summary>Saves every row, which also applies them; starting with the system has its own call.</summary>
    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        // Settings that no row edits pass through unchanged, because Edited builds on the stored
        // settings with a with-expression.
        await _applier.ChangeAsync(Edited, Lifetime);
        // Saved is null only before the first load; the autostart call is made only when the
        // switch differs from what was read.
        if (StartWithSystem.Value != StartWithSystem.Saved) await _applier.SetAutostartAsync(StartWithSystem.Value, Lifetime);
        // Reloading makes each row's saved value match the store, so a row no longer looks edited;
        // the reload's error is the save's result.
        var error = await LoadAsync();
        // With an empty Status this yields "Saved." because Trim drops the trailing space.
        Status = ("Saved. " + Status).Trim();
        return error;
    });

    [RelayCommand]
    private Task DiscardAsync() => RunAsync(LoadAsync);

    /// <summary>Forgets an offline display on the second press.</summary>
    [RelayCommand]
    private Task ForgetAsync(DisplayBlock block)
    {
        // The first press only marks the block, which changes ForgetText; blocks are rebuilt on
        // every load, so any reload also drops a pending confirmation.
        if (!block.ConfirmingForget)
        {
            block.ConfirmingForget = true;
            return Task.CompletedTask;
        }
        // ForgetAsync returning false is reported as a connected display; on success the page
        // reloads so the forgotten block disappears.
        return RunAsync(async () => await _displays.ForgetAsync(block.Display.Id, Lifetime)
            ? await LoadAsync()
            : "This display is connected. Switch it off, then forget it.");
    }

    /// <summary>
    /// A select row whose label matches no choice has a null Chosen, and the stored value is kept.
    /// The TV switches always replace the television settings. A blank or whitespace name becomes
    /// null and a display with neither TV nor input has a null Television, so With removes that
    /// display's entry.
    /// </summary>
    private AppSettings Edited(AppSettings s) => s with
    {
        OpenCartridgeAtStartup = OpenAtStart.Value,
        RunInBackground = RunInBackground.Value,
        OpenCartridgeWithGuide = GuideOpens.Value,
        ControlWindowsWithController = ControlWindows.Value,
        ReturnToCartridgeAfterGame = ReturnAfterGame.Value,
        CartridgeDisplay = CartridgeDisplay.Chosen ?? s.CartridgeDisplay,
        Display = s.Display with
        {
            OnOpen = OnOpen.Chosen ?? s.Display.OnOpen,
            OnOpenWithoutPcDisplay = OnOpenWithoutPc.Chosen ?? s.Display.OnOpenWithoutPcDisplay,
            OnClose = OnClose.Chosen ?? s.Display.OnClose,
            WindowMode = WindowMode.Chosen ?? s.Display.WindowMode,
        },
        Television = new TelevisionSettings(TvOn.Value, TvOff.Value),
        DisplayNames = With(s.DisplayNames, Displays.Select(d => (d.Display.Id, d.Name.Trim() is { Length: > 0 } n ? n : null))),
        DisplayTelevisions = With(s.DisplayTelevisions, Displays.Select(d => (d.Display.Id, d.Television))),
    };

    // The saved entries with each display's own replaced, or removed where it has none.
    private static Dictionary<string, T> With<T>(IReadOnlyDictionary<string, T> saved, IEnumerable<(string Id, T? Value)> shown)
        where T : class
    {
        // Works on a copy, so the stored dictionary is not changed. Entries for displays not shown
        // are kept. Example: saved {A: Desk, B: Tv} with shown [(A, null), (C, Couch)] gives {B:
        // Tv, C: Couch}.
        var all = saved.ToDictionary();
        foreach (var (id, value) in shown)
        {
            if (value is null) all.Remove(id);
            else all[id] = value;
        }
        return all;
    }

    // Another TV has other inputs: the one chosen stays, among the new TV's.
    private void ReloadInputs(DisplayBlock block) => _ = RunAsync(async () =>
    {
        // Passing the chosen and saved inputs keeps both offered, under their own names, even when
        // the new TV does not list them.
        Status = await FillInputsAsync(block, block.Input.Chosen ?? "", block.Input.SavedValue ?? "");
        return null;
    });

    // The TV's inputs, after the choice to keep the input; returns the list's note.
    private async Task<string> FillInputsAsync(DisplayBlock block, string current, string saved)
    {
        // An empty id, from the no-TV choice or no choice, is passed through as the empty string.
        var inputs = await _televisions.InputsAsync(block.Tv.Chosen ?? "", Lifetime);
        // The first choice has an empty value under the keep-input label, so choosing it stores no
        // input.
        var choices = new[] { new Choice("", TelevisionTexts.KeepInput) }.Concat(inputs.Inputs.Select(i => new Choice(i, i)));
        block.Input.Load(choices, saved, current);
        return inputs.Note;
    }

    private async Task<string> TelevisionStatusAsync()
    {
        // Without a current account the TV status is only a sign-in hint; the server is not asked.
        if (await _accounts.GetCurrentAsync(Lifetime) is not { } account) return TelevisionTexts.SignInTo("see the TV");
        var result = await _television.StatusAsync(account, Lifetime);
        // Arms are tried in order: no result gives the problem text, then an unready Home
        // Assistant, then no TV, then a ready TV with or without a reported input.
        return result.Value switch
        {
            null => result.Problem,
            { HomeAssistantReady: false } => "Home Assistant is not set up on the server.",
            { Available: false } => "The server has no TV chosen.",
            { Input.Length: > 0 } tv => $"Ready, showing {tv.Input}.",
            _ => "Ready.",
        };
    }
}

/// <summary>A choice's stored value and the words it is shown in.</summary>
public sealed record Choice(string Value, string Label);

/// <summary>An on/off row: its state, and the state saved.</summary>
public sealed partial class SwitchRow : ObservableObject
{
    /// <summary>
    /// Value is the switch as shown; it starts equal to Saved on each load.
    /// </summary>
    [ObservableProperty] public partial bool Value { get; set; }
    /// <summary>
    /// Null until the first Load, so Value differs from it only after a load and an edit.
    /// </summary>
    [ObservableProperty] public partial bool? Saved { get; set; }

    public void Load(bool saved)
    {
        Saved = saved;
        Value = saved;
    }
}

/// <summary>A row chosen from labelled values: the label showing, and the label saved.</summary>
public sealed partial class SelectRow : ObservableObject
{
    /// <summary>
    /// Value and label pairs behind Options; Chosen and SavedValue look labels up here, so with two
    /// equal labels the first pair wins.
    /// </summary>
    private IReadOnlyList<Choice> _choices = [];

    [ObservableProperty] public partial IReadOnlyList<string> Options { get; set; } = [];
    [ObservableProperty] public partial string? Value { get; set; }
    [ObservableProperty] public partial string? Saved { get; set; }

    /// <summary>The value of the label showing; null when none is.</summary>
    public string? Chosen => _choices.FirstOrDefault(c => c.Label == Value)?.Value;

    /// <summary>The value saved; null when none is.</summary>
    public string? SavedValue => _choices.FirstOrDefault(c => c.Label == Saved)?.Value;

    /// <summary>Offers the choices, and a value saved or showing that is not among them under its own name.</summary>
    public void Load(IEnumerable<Choice> choices, string? saved, string? current = null)
    {
        // The caller's choices are copied, so values added below never change them.
        var all = choices.ToList();
        // Both the saved and the showing value are checked. Example: choices with values "" and
        // "HDMI 1", saved "HDMI 3", current null: "HDMI 3" is added under its own name and both
        // Saved and Value show it. With saved and current null nothing is added and Value is null.
        foreach (var value in new[] { saved, current ?? saved })
            if (value is not null && all.All(c => c.Value != value)) all.Add(new Choice(value, value));
        _choices = all;
        Options = [.. all.Select(c => c.Label)];
        Saved = LabelOf(saved);
        Value = LabelOf(current ?? saved);
    }

    private string? LabelOf(string? value) => _choices.FirstOrDefault(c => c.Value == value)?.Label;
}

/// <summary>One display's block: its own name, its TV and the input to switch to.</summary>
public sealed partial class DisplayBlock : ObservableObject
{
    /// <summary>
    /// savedName is the name stored for this display, or empty when none is; Name starts equal to
    /// it.
    /// </summary>
    public DisplayBlock(DisplayChoice display, string savedName, Action<DisplayBlock> tvChanged)
    {
        Display = display;
        SavedName = savedName;
        Name = savedName;
        // Only a change of the shown TV label runs tvChanged; the subscription is made before any
        // Load, so loading the row raises it too.
        Tv.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(SelectRow.Value)) tvChanged(this);
        };
    }

    public DisplayChoice Display { get; }
    public string SavedName { get; }
    /// <summary>
    /// Only a display that is offline can be forgotten.
    /// </summary>
    public bool CanForget => !Display.Online;
    public SelectRow Tv { get; } = new();
    public SelectRow Input { get; } = new();

    [ObservableProperty, NotifyPropertyChangedFor(nameof(NameEdited))]
    public partial string Name { get; set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(ForgetText))]
    public partial bool ConfirmingForget { get; set; }

    /// <summary>
    /// Compared with the saved name untrimmed, so adding only spaces counts as an edit although
    /// Edited trims them away.
    /// </summary>
    public bool NameEdited => Name != SavedName;

    /// <summary>The TV and input chosen; null when neither is, which leaves both to the server.</summary>
    public DisplayTelevision? Television =>
        new DisplayTelevision(Tv.Chosen ?? "", Input.Chosen ?? "") is var tv && tv == new DisplayTelevision() ? null : tv;

    public string ForgetText => ConfirmingForget ? "Press again to forget" : "Forget this display";
}
