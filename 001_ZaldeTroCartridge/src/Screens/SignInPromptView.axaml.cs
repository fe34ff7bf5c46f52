/*
 * Code-behind for the sign-in prompt screen; it only loads its markup.
 */
using Avalonia.Controls;
using ZaldeTro.Cartridge.Controls;

namespace ZaldeTro.Cartridge.Screens;

public sealed partial class SignInPromptView : ScreenView
{
    public SignInPromptView() => InitializeComponent();
}
