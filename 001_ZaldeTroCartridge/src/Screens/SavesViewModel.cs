/*
 * Loads a game's saves into a list of choices and acts on the one picked. ActivateAsync rebuilds
 * Choices in a fixed order: one row per playthrough, then the new-playthrough row, then a "Copy
 * from" row per other person, then an own-profiles row when there is one. Every row shares
 * ChooseCommand, so ChooseAsync tells rows apart by key: copy rows push CopyFromViewModel, the new
 * row creates a playthrough, and other rows switch to the playthrough whose Guid is the key.
 */
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using ZaldeTro.Contracts;
using CommunityToolkit.Mvvm.Input;
using System.Linq;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// A game's playthroughs, "Start a new playthrough", and copying another
/// person's or one of your profiles' saves.
/// </summary>
public sealed partial class SavesViewModel : SaveListViewModel
{
    private readonly GameCard card;
    private readonly SavesActions actions;
    private readonly Navigator navigator;
    private readonly CopyActions copy;

    private SavesOverview? _overview;
    private System.Collections.Generic.IReadOnlyList<KnownPerson> _others;
    private KnownPerson? _own;
    /// <summary>
    /// Playthrough keys are Guid strings, which never equal "new" or "own" and never start with
    /// "copy:", so these keys cannot collide with them.
    /// </summary>
    private const string NewKey = "new";
    private const string CopyPrefix = "copy:";
    private const string OwnKey = "own";

    public SavesViewModel(GameCard card, SavesActions actions, Navigator navigator,
        CopyActions copy)
    {
        this.card = card;
        this.actions = actions;
        this.navigator = navigator;
        this.copy = copy;
        _others = System.Array.Empty<KnownPerson>();
    }

    public override string Caption => "SAVES";
    public override string Title => card.Title;

    public override async System.Threading.Tasks.Task ActivateAsync()
    {
        _overview = await actions.LoadAsync(card.Game, Lifetime);
        var owner = (await actions.OwnerAsync(Lifetime)).Owner;
        Who = owner?.IsGroup == true ? owner.Title : null;
        // ActivateAsync runs again whenever the screen becomes current, so the old rows are
        // cleared first to avoid duplicates.
        Choices.Clear();
        Line = _overview?.Error;
        var list = _overview?.Playthroughs;
        // With no playthrough list, only the error line is shown, and no new, copy or focus setup
        // happens.
        if (list is null) return;

        foreach (var playthrough in list.Playthroughs)
            Choices.Add(new SaveChoice(playthrough.Id.ToString(), playthrough.Name,
                SaveListViewModel.Detail(playthrough.LastPlayed, playthrough.PlayedSeconds),
                IsCurrent: playthrough.Id == list.CurrentId,
                IsNew: false, ChooseCommand));
        Choices.Add(new SaveChoice(NewKey, "Start a new playthrough", string.Empty,
            IsCurrent: false, IsNew: true, ChooseCommand));
        _others = await copy.OthersAsync(card.Game, Lifetime);
        foreach (var other in _others)
            Choices.Add(new SaveChoice(CopyPrefix + other.Key, "Copy from " + other.Name,
                string.Empty, IsCurrent: false, IsNew: false, ChooseCommand));
        // copy one of your own profiles' saves
        _own = await copy.OwnAsync(card.Game, Lifetime);
        if (_own is not null)
            Choices.Add(new SaveChoice(OwnKey, "Copy one of yours", string.Empty,
                IsCurrent: false, IsNew: false, ChooseCommand));
        // A focus key set earlier is kept; otherwise the current playthrough gets focus, or "new"
        // when CurrentId is null.
        FocusKey ??= list.CurrentId?.ToString() ?? NewKey;
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task ChooseAsync(SaveChoice? choice)
    {
        // The IsBusy check stops a second choice from starting while a create or switch is still
        // running.
        if (choice is null || _overview is null || IsBusy) return;
        var copySource = CopySourceOf(choice);
        if (copySource is not null)
        {
            // "Copy from" opens its own screen
            await navigator.PushAsync<CopyFromViewModel>(copySource, card);
            return;
        }
        // A copy key with no matching person ends here, because parsing it as a Guid would throw.
        if (choice.Key.StartsWith(CopyPrefix, System.StringComparison.Ordinal)) return;

        IsBusy = true;
        Line = "Getting your save...";
        var result = choice.IsNew ? await actions.CreateAsync(_overview, Lifetime)
            : choice.IsCurrent ? SaveActionResult.Ok
                : await actions.SwitchAsync(_overview, System.Guid.Parse(choice.Key), Lifetime);
        IsBusy = false;
        Line = result.Error;
        // On failure the screen stays open with the error in Line.
        if (result.IsOk) await navigator.BackAsync();
    }

    private KnownPerson? CopySourceOf(SaveChoice choice)
        => choice.Key == OwnKey ? _own
            : _others.FirstOrDefault(person => CopyPrefix + person.Key == choice.Key);
}
