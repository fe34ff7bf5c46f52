/*
 * A user control whose constructor only loads its generated XAML layout.
 */
using Avalonia.Controls;

namespace ZaldeTro.Cartridge.Menu;

public sealed partial class QuickMenuView : UserControl
{
	public QuickMenuView()
	{
		InitializeComponent();
	}
}
