/*
 * Screen view whose constructor only builds its Avalonia controls.
 */
using Avalonia.Controls;
using ZaldeTro.Cartridge.Controls;

namespace ZaldeTro.Cartridge.Screens;

public sealed partial class GameView : ScreenView
{
	public GameView()
	{
		// Named controls are usable only after this call.
		InitializeComponent();
	}
}
