using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using ZaldeTro.Cartridge.Input;
using ZaldeTro.Ui;

namespace ZaldeTro.Cartridge.Keyboard;

// The cartridge's on-screen keyboard: one view, typing into whichever
// TextBox opens it.
public sealed class KeyboardSession
{
	private readonly ControllerKinds _kinds;
	private OnScreenKeyboard? _view;
	private TextBox? _box;

	public KeyboardSession(ControllerKinds kinds)
	{
		_kinds = kinds;
	}

	public bool IsOpen => _box is not null;

	public void Attach(OnScreenKeyboard view)
	{
		_view = view;
		view.IsVisible = false;
		view.Pressed += OnPressed;
		_kinds.Changed += () => view.Family = _kinds.Current;
	}

	public void Open(TextBox box)
	{
		OnScreenKeyboard? view = _view;
		if (view is null || IsOpen)
		{
			return;
		}

		_box = box;
		view.Family = _kinds.Current;
		view.Reset();
		Update();
		view.IsVisible = true;

		box.PropertyChanged += OnBoxChanged;

		// Focus moving away from the box closes the keyboard.
		box.LostFocus += OnLostFocus;
	}

	public void Close()
	{
		TextBox? box = End();
		box?.Focus(NavigationMethod.Directional);
	}

	private TextBox? End()
	{
		TextBox? box = _box;
		if (box is null)
		{
			return null;
		}

		box.PropertyChanged -= OnBoxChanged;
		box.LostFocus -= OnLostFocus;
		_box = null;

		if (_view is not null)
		{
			_view.IsVisible = false;
		}

		return box;
	}

	// Always handled while open, so nothing it swallows reaches the panes below.
	public bool Handle(NavAction action)
	{
		if (!IsOpen)
		{
			return false;
		}

		if (action == NavAction.Back)
		{
			Close();
		}
		else if (KeyboardPads.ButtonOf(action) is { } button)
		{
			_view?.Apply(button);
		}

		return true;
	}

	private void OnPressed(KeyboardAction action)
	{
		TextBox? box = _box;
		if (box is null)
		{
			return;
		}

		if (action.Kind == KeyboardActionKind.Close)
		{
			Close();
			return;
		}

		TextBoxTyping.Apply(box, action);
	}

	private void OnBoxChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
	{
		if (e.Property == TextBox.TextProperty || e.Property == TextBox.CaretIndexProperty)
		{
			Update();
		}
	}

	private void Update()
	{
		if (_view is not null && _box is not null)
		{
			_view.Preview = TextBoxTyping.Preview(_box);
		}
	}

	// Once focus has settled on another control, the keyboard goes away
	// without pulling focus back to the box.
	private void OnLostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
	{
		Dispatcher.UIThread.Post(CloseIfFocusLeft, DispatcherPriority.Input);
	}

	private void CloseIfFocusLeft()
	{
		TextBox? box = _box;
		if (box is { } && TopLevel.GetTopLevel(box)?.FocusManager?.GetFocusedElement() is Control focused && focused != box)
		{
			End();
		}
	}
}
