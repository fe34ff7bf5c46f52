using Avalonia.Media.Imaging;
using ZaldeTro.Core;
using System.Windows.Input;

namespace ZaldeTro.Cartridge.Services;

/// <summary>A game as Home shows it: the catalogued game, its cover, the command its
/// window runs, and a line of what it left of the player.</summary>
public record GameCard(Game Game, Bitmap Cover, ICommand Open, string Status = "")
{
    public string Id => Game.Id;

    public string Title => Game.Title;
}
