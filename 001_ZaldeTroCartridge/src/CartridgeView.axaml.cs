/*
 * Hosts the cartridge UI as a control bound to the root view model, and forwards the host window's
 * key presses to the input router. Each attach hooks KeyDown on the current window and each detach
 * unhooks it. Startup runs only on the first attach into a window: behaviors attach, the model's
 * StartAsync completes, then input starts.
 */
using Avalonia.Controls;
using ZaldeTro.Cartridge.Controls;
using ZaldeTro.Cartridge.Input;

namespace ZaldeTro.Cartridge;

/// <summary>
/// The whole cartridge UI — the virtual screen mounted by the shell.
/// </summary>
public sealed partial class CartridgeView : UserControl
{
    private readonly MainViewModel _model;
    private readonly InputRouter _router;
    private readonly WindowBehaviors _behaviors;
    private Window? _window;
    private bool _started;

    public CartridgeView(MainViewModel model, InputRouter router, WindowBehaviors behaviors)
    {
        InitializeComponent();

        _model = model;
        _router = router;
        _behaviors = behaviors;
        DataContext = model;

        AttachedToVisualTree += OnAttached;
        DetachedFromVisualTree += OnDetached;
    }

    private async void OnAttached(object? sender, Avalonia.VisualTreeAttachmentEventArgs e)
    {
        // Grab the host window: it delivers the key input.
        if (TopLevel.GetTopLevel(this) is not Window window)
        {
            // When the top level is not a Window, nothing is hooked and startup waits for a later
            // attach.
            return;
        }

        _window = window;
        _window.KeyDown += OnKeyDown;

        // Reattaching after a detach only re-subscribes keys, so startup never runs twice.
        if (_started)
        {
            return;
        }

        _started = true;

        _behaviors.Attach(window, Keyboard);
        await _model.StartAsync();
        // Starting input waits for StartAsync, which pushes and shows the first screen.
        _behaviors.StartInput(window);
    }

    private void OnDetached(object? sender, Avalonia.VisualTreeAttachmentEventArgs e)
    {
        if (_window is not null)
        {
            _window.KeyDown -= OnKeyDown;
        }

        _window = null;
    }

    private async void OnKeyDown(object? sender, Avalonia.Input.KeyEventArgs e)
    {
        // HandleKey may return null, so a completed task is awaited in its place.
        await (_router.HandleKey(e) ?? System.Threading.Tasks.Task.CompletedTask);
    }
}
