using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ZaldeTro.Ui;
using System.Linq;

namespace ZaldeTro.Cartridge.Menu;

/// <summary>
/// Keyboard focus for the quick menu: focuses the page's chosen button when a page is shown,
/// and restores the previously focused control when the menu closes.
/// </summary>
public sealed class QuickMenuFocus
{
    private readonly QuickMenuViewModel _menu;
    private Control? _before;

    public QuickMenuFocus(QuickMenuViewModel menu)
    {
        _menu = menu;
    }

    public void Attach(Window window)
    {
        _menu.Opening += () =>
            _before = window.FocusManager?.GetFocusedElement() as Control;

        _menu.PageChanged += () => Dispatcher.UIThread.Post(() => FocusChoice(window),
            DispatcherPriority.Loaded);

        _menu.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(QuickMenuViewModel.IsOpen) && !_menu.IsOpen)
                Dispatcher.UIThread.Post(Restore, DispatcherPriority.Loaded);
        };
    }

    private void FocusChoice(Window window)
    {
        // force a layout pass so the overlay's buttons exist before looking for them
        window.UpdateLayout();
        var overlay = window.GetVisualDescendants().OfType<ModalDialog>().FirstOrDefault();
        if (overlay is not null) FocusKeys.Focus<PillButton>(overlay, _menu.FocusKey);
    }

    private void Restore()
    {
        if (_before is { IsEffectivelyEnabled: true, IsEffectivelyVisible: true })
            _before.Focus(NavigationMethod.Directional);
    }
}
