using ZaldeTro.Cartridge.Controls;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// The game library screen: a search field over a wrapping grid of
/// game tiles.
/// </summary>
public sealed partial class LibraryView : ScreenView
{
    public LibraryView()
    {
        InitializeComponent();
    }
}
