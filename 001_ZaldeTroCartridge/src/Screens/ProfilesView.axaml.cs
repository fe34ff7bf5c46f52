/*
 * Code-behind for a screen view whose constructor loads its Avalonia markup.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using ZaldeTro.Cartridge.Controls;

namespace ZaldeTro.Cartridge.Screens;

public sealed partial class ProfilesView : ScreenView
{
    public ProfilesView()
    {
        // Builds the controls declared in the paired AXAML file; without it the view is empty.
        InitializeComponent();
    }
}
