using Avalonia;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ZaldeTro.Cartridge.Controls;
using ZaldeTro.Ui;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// Home: the hero follows the focused (or hovered) shelf tile, and the clock ticks while shown.
/// </summary>
public sealed partial class HomeView : ScreenView
{
	private readonly DispatcherTimer _clock = new() { Interval = TimeSpan.FromSeconds(1) };

	public HomeView()
	{
		InitializeComponent();
		_clock.Tick += (_, _) => (DataContext as HomeViewModel)?.RefreshClock();
		Recents.AddHandler(GotFocusEvent, (_, e) => Select(e.Source));
		Recents.AddHandler(PointerMovedEvent, (_, e) => Select(e.Source));
	}

	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
	{
		base.OnAttachedToVisualTree(e);
		_clock.Start();
	}

	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
	{
		_clock.Stop();
		base.OnDetachedFromVisualTree(e);
	}

	private void Select(object? source)
	{
		if ((source as Visual)?.FindAncestorOfType<ShelfItem>(includeSelf: true) is { } item
			&& FocusKeys.GetKey(item) is { } key)
		{
			(DataContext as HomeViewModel)?.Select(key);
		}
	}
}
