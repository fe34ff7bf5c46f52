/*
 * Lists another household member's saves for one game and copies the chosen one in. ActivateAsync
 * rebuilds Choices from a fresh lookup and caches it in _found; ChooseAsync matches a picked
 * choice back to that cache by Id string. A successful copy steps back two screens.
 */
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Contracts;
using ZaldeTro.Core;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// COPY FROM on the own-a-copy stack. This lists the saves the
/// other kid has made of the same game.
/// Picking one copies that save in.
/// </summary>
public sealed partial class CopyFromViewModel : SaveListViewModel
{
    private readonly KnownPerson _from;
    private readonly GameCard _card;
    private readonly CopyActions _actions;
    private readonly Navigator _navigator;
    /// <summary>
    /// Filled by ActivateAsync; a choice whose key matches nothing here is ignored by ChooseAsync.
    /// </summary>
    private IReadOnlyList<HouseholdPlaythrough> _found = [];

    public CopyFromViewModel(
        KnownPerson from,
        GameCard card,
        CopyActions actions,
        Navigator navigator)
    {
        _from = from;
        _card = card;
        _actions = actions;
        _navigator = navigator;
    }

    public override string Caption => $"COPY FROM {_from.Name.ToUpperInvariant()}";
    public override string Title => _card.Title;

    public override Task ActivateAsync()
    {
        Choices.Clear();
        _found = CopyActions.PlaythroughsOf(_from, _card.Game);
        Line = _found.Count == 0
            ? $"{_from.Name} has no saves for this game yet."
            : null;
        foreach (var p in _found)
        {
            Choices.Add(new(
                p.Id.ToString(),
                p.Name,
                Detail(p.LastPlayed, p.PlayedSeconds),
                false,
                false,
                ChooseCommand));
        }

        // Keeps any existing focus across reactivation; only when none is set does it fall to the
        // first save, staying null on an empty list.
        FocusKey ??= Choices.FirstOrDefault()?.Key;
        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task ChooseAsync(SaveChoice? choice)
    {
        // IsBusy stops a second copy starting while one is awaited.
        if (choice is null || IsBusy) return;
        var picked = _found.FirstOrDefault(p => p.Id.ToString() == choice.Key);
        if (picked is null) return;

        IsBusy = true;
        Line = "Copying...";
        var outcome = await _actions.CopyAsync(_card.Game, _from, picked, Lifetime);
        IsBusy = false;
        // Replaces "Copying..." with the outcome's error; on failure the screen stays with that
        // message.
        Line = outcome.Error;
        if (!outcome.IsOk) return;

        await _navigator.BackAsync();  // the copy list
        await _navigator.BackAsync();  // this card's saves
    }
}
