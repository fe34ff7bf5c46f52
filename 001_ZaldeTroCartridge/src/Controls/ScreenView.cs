/*
 * Keeps keyboard focus in step with the ScreenViewModel found in DataContext. On attach it
 * subscribes to the view model's focus requests and restores the saved key once layout has run.
 * Whenever a descendant gains focus, the nearest tagged key is written back and the control is
 * scrolled into view. Detaching unsubscribes so the view model keeps no handler to a removed view.
 */
namespace ZaldeTro.Cartridge.Controls
{
  using Avalonia;
  using Avalonia.Controls;
  using Avalonia.Input;
  using Avalonia.Interactivity;
  using Avalonia.Threading;
  using Avalonia.VisualTree;
  using ZaldeTro.Cartridge.Navigation;
  using ZaldeTro.Ui;
  using System.Linq;

  public abstract class ScreenView : UserControl
  {
    private ScreenViewModel _screen;

    protected ScreenView()
    {
      // Bubble routing lets this one handler see focus changes from any descendant.
      AddHandler(InputElement.GotFocusEvent, OnChildFocused, RoutingStrategies.Bubble);
    }

    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
      base.OnAttachedToVisualTree(e);
      _screen = DataContext as ScreenViewModel;
      if (_screen is null)
        return;
      _screen.FocusRequested += OnFocusRequested;
      // Loaded priority lets children exist before focus is attempted.
      Dispatcher.UIThread.Post(() => FocusKey(_screen.FocusKey), DispatcherPriority.Loaded);
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
      if (_screen is not null)
        _screen.FocusRequested -= OnFocusRequested;
      base.OnDetachedFromVisualTree(e);
    }

    private void OnFocusRequested(string key)
    {
      Dispatcher.UIThread.Post(() => FocusKey(key), DispatcherPriority.Loaded);
    }

    private void OnChildFocused(object sender, FocusChangedEventArgs e)
    {
      // Walks upward from the focused element and takes the first key found, so focusing an
      // untagged child records its tagged container's key.
      if ((e.Source as Visual)?.GetSelfAndVisualAncestors().OfType<Control>().Select(FocusKeys.GetKey).FirstOrDefault(k => k is not null) is string key && _screen is not null)
        _screen.FocusKey = key;
      if (e.Source is Control focused)
        focused.BringIntoView(new Rect(focused.Bounds.Size).Inflate(16.0));
    }

    private void FocusKey(string key)
    {
      // A posted call may run after detach; it then does nothing.
      if (!this.IsAttachedToVisualTree())
        return;
      UpdateLayout();
      FocusKeys.Focus<InputElement>(this, key);
    }
  }
}
