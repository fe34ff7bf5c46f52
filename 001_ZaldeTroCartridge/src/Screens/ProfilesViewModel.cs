using System.Collections.ObjectModel;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// Lists the PC's Play Kit accounts. Selecting one begins its sign-in and
/// opens wherever that leads.
/// </summary>
public sealed partial class ProfilesViewModel : ScreenViewModel
{
    private readonly ProfileChoices _choices;
    private readonly ProfileEntry _entry;
    private readonly PickNavigation _navigation;
    private readonly KitOpener _kit;

    /// <summary>
    /// The accounts, one card per stored profile. Server addresses are
    /// folded into the name only when they actually differ between cards —
    /// otherwise the subtitle repeats itself on every row.
    /// </summary>
    public ObservableCollection<ProfileCard> Profiles { get; } = new();

    [ObservableProperty] private bool _isJoining;

    [ObservableProperty] private string _message = string.Empty;

    // Set while a prompt this screen opened (PIN, sign-in) is on top: coming back from it
    // must not start the turn over, or the profile the PIN just seated is dropped again.
    private bool _prompted;

    public ProfilesViewModel(
        ProfileChoices choices,
        ProfileEntry entry,
        PickNavigation navigation,
        KitOpener kit)
    {
        _choices = choices;
        _entry = entry;
        _navigation = navigation;
        _kit = kit;

        entry.Turns.Changed += OnTurnChanged;
        Lifetime.Register(() => entry.Turns.Changed -= OnTurnChanged);
    }

    /// <summary>True when there is at least one account to show.</summary>
    public bool HasProfiles => Profiles.Count > 0;

    public string Heading => _entry.Turns.IsNumbered
        ? $"Player {_entry.Turns.PlayerNumber}"
        : HasProfiles ? "Welcome back" : "Sign in to get started";

    public string SubHeading => HasProfiles
        ? "Who's playing today?"
        : "Accounts you sign in with on this PC show up here.";

    /// <summary>True when every account is taken.</summary>
    public bool NobodyLeft => HasProfiles && Profiles.All(p => p.IsTaken);

    public override async Task ActivateAsync()
    {
        if (!_entry.Turns.IsJoining && !_prompted)
        {
            _entry.Turns.StartOver();
        }

        _prompted = false;

        IsJoining = _entry.Turns.IsJoining;
        Message = string.Empty;
        Profiles.Clear();

        var choices = await _choices.ListAsync(Lifetime);
        var showServer = choices.Select(c => c.ServerUrl).Distinct().Count() > 1;
        foreach (var choice in choices)
        {
            Profiles.Add(new ProfileCard(choice, SelectCommand, showServer, _entry.Turns.IsTaken(choice.ProfileId)));
        }

        var last = await _choices.LastUsedProfileIdAsync(Lifetime);
        FocusKey ??= FirstFocus(last);
        OnPropertyChanged(nameof(HasProfiles));
        OnTurnChanged();
    }

    /// <summary>
    /// Selects the only account when there is exactly one and it already
    /// has a session.
    /// </summary>
    public Task SelectOnlyAccountAsync()
    {
        if (Profiles is { Count: 1 } && Profiles[0] is { Choice: { HasSession: true } choice })
        {
            return SelectAsync(choice);
        }
        return Task.CompletedTask;
    }

    public override Task LeaveAsync()
    {
        if (IsJoining)
        {
            _entry.Turns.Decline();
        }
        return Task.CompletedTask;
    }

    private string? FirstFocus(string? last)
    {
        // Focus the last used account if it is free, else the first free
        // one, else the way out.
        var offered = Profiles.Where(p => !p.IsTaken).ToList();
        return offered.FirstOrDefault(p => p.Id == last)?.Id
            ?? offered.FirstOrDefault()?.Id
            ?? (IsJoining ? "back" : "open-kit");
    }

    private void OnTurnChanged()
    {
        OnPropertyChanged(nameof(Heading));
        OnPropertyChanged(nameof(SubHeading));
        OnPropertyChanged(nameof(NobodyLeft));
    }

    [RelayCommand]
    private async Task SelectAsync(ProfileChoice? choice)
    {
        if (choice is null)
        {
            return;
        }

        Message = choice.HasSession ? string.Empty : "Checking the server...";

        var step = await _entry.BeginAsync(choice, Lifetime);
        Message = step == AccessStep.Connect
            ? $"Connect to the server to sign in as {choice.Name}."
            : string.Empty;

        _prompted = step is AccessStep.SignIn or AccessStep.PinOnline or AccessStep.PinOffline;
        await _navigation.OpenAsync(choice, step);
    }

    [RelayCommand]
    private async Task OpenKit()
    {
        await _kit.OpenSignInAsync(null);
    }

    [RelayCommand]
    private async Task BackAsync()
    {
        await _navigation.DeclineAsync();
    }

    [RelayCommand]
    private void OpenMenu()
    {
        _navigation.OpenMenu();
    }
}
