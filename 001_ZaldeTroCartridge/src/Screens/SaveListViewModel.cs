using System.Collections.ObjectModel;
using System.Windows.Input;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// One selectable save on a save list.
/// </summary>
public sealed record SaveChoice(
    string Key,
    string Name,
    string Detail,
    bool IsCurrent,
    bool IsNew,
    ICommand Choose)
{
    /// <summary>True when there is a last-played line to show.</summary>
    public bool HasDetail => Detail.Length > 0;
}

/// <summary>
/// Base for screens that list saves to choose from.
/// </summary>
public abstract partial class SaveListViewModel : ScreenViewModel
{
    /// <summary>A status line; null hides it.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasLine))] public partial string? Line { get; set; }
    [ObservableProperty] public partial bool IsBusy { get; set; }

    /// <summary>Who the list is about; null hides it.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasWho))] public partial string? Who { get; set; }

    public ObservableCollection<SaveChoice> Choices { get; } = new();

    public abstract string Caption { get; }
    public abstract string Title { get; }

    public bool HasLine => Line is not null;
    public bool HasWho => Who is not null;

    protected static string Detail(DateTimeOffset? lastPlayed, long playedSeconds) =>
        PlaytimeText.LastPlayed(
            lastPlayed is { } at ? new GamePlay(at, TimeSpan.FromSeconds(playedSeconds)) : null);
}
