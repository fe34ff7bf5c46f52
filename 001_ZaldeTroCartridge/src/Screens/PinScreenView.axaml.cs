using ZaldeTro.Cartridge.Controls;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using ZaldeTro.Ui;
using Avalonia.Controls;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// PIN screen code-behind: the Go glyph of the on-screen pad submits.
/// </summary>
public sealed partial class PinScreenView : ScreenView
{
    public PinScreenView()
    {
        InitializeComponent();
        Entry.Completed += async (_, _) =>
        {
            if (DataContext is PinScreenViewModel vm)
            {
                await vm.SubmitAsync();
            }
        };
    }
}
