using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using ZaldeTro.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZaldeTro.Cartridge.Menu;

// The cartridge's quick menu: one page flipping between the menu
// (Exit and the three power actions), its "are you sure?", and its progress
// report or failure text.
public sealed partial class QuickMenuViewModel : ObservableObject
{
	private readonly PowerFlow _flow;
	private readonly IAppModeSwitcher _mode;

	// The page's work (the question read, a power command) runs against this;
	// opening a page cancels it, so backing away mid-work just throws the old
	// answer away.
	private CancellationTokenSource? _work;
	private bool _onMain;
	private string? _returnTo;

	[ObservableProperty]
	public partial bool IsOpen { get; set; }

	// What the page is about.
	[ObservableProperty]
	public partial string Title { get; set; }

	// Empty lets the column collapse back to just the buttons.
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasMessage))]
	public partial string Message { get; set; }

	public QuickMenuViewModel(PowerFlow flow, IAppModeSwitcher mode)
	{
		_flow = flow;
		_mode = mode;
		Title = string.Empty;
		Message = string.Empty;
		Items = new ObservableCollection<QuickMenuItem>();
		FocusKey = string.Empty;
	}

	// The page's buttons, in order; the view's ItemsControl follows this.
	public ObservableCollection<QuickMenuItem> Items { get; }

	public bool HasMessage => Message.Length > 0;

	// The key the overlay's focus node should land on this page.
	public string FocusKey { get; private set; }

	public event Action? Opening;

	public event Action? PageChanged;

	public void Toggle()
	{
		if (IsOpen)
		{
			Close();
			return;
		}

		Open();
	}

	public void Open()
	{
		if (IsOpen)
		{
			return;
		}

		Opening?.Invoke();
		ShowMain();

		// The page is in place before it becomes visible.
		IsOpen = true;
	}

	public void Close()
	{
		Cancel();
		IsOpen = false;
	}

	public void Back()
	{
		if (_onMain)
		{
			Close();
		}
		else
		{
			ShowMain(_returnTo);
		}
	}

	private void ShowMain(string? focus = null)
	{
		Cancel();
		Show(
			"Quick menu",
			null,
			new[]
			{
				Item("exit", "Exit Cartridge", ExitAsync),
				PowerItem(PowerAction.Restart),
				PowerItem(PowerAction.Sleep),
				PowerItem(PowerAction.ShutDown),
			},
			focus);
		_onMain = true;
	}

	private QuickMenuItem PowerItem(PowerAction action)
	{
		return Item(PowerTexts.Key(action), PowerTexts.Label(action), () => AskAsync(action));
	}

	// Exit runs at once rather than asking.
	private async Task ExitAsync()
	{
		Close();
		await _mode.LeaveCartridgeAsync();
	}

	private async Task AskAsync(PowerAction action)
	{
		CancellationToken token = Restart();
		_returnTo = PowerTexts.Key(action);

		try
		{
			PowerQuestion question = await _flow.AskAsync(action, token);
			QuickMenuItem confirm = question.Blocked
				? Item(question.ConfirmKey, question.ConfirmLabel, () => AskAsync(action))
				: Item(question.ConfirmKey, question.ConfirmLabel, () => RunAsync(action, question));
			IReadOnlyList<QuickMenuItem> items = question.Blocked ? new[] { confirm } : new[] { confirm, CancelItem() };
			Show(question.Title, question.Message, items);
		}
		catch (OperationCanceledException)
		{
			// The page moved on mid-question; showing this answer would paint
			// over the newer page.
		}
	}

	private async Task RunAsync(PowerAction action, PowerQuestion question)
	{
		CancellationToken token = Restart();
		Show(question.Title, "Please wait...", new[] { CancelItem() });

		try
		{
			string? error = await _flow.RunAsync(action, question, text => Message = text, token);

			if (error is null)
			{
				// Nothing left to show, so the overlay closes.
				Close();
				return;
			}

			Show(question.Title, error, new[] { Item("retry", "Try again", () => AskAsync(action)) });
		}
		catch (OperationCanceledException)
		{
			// Same as AskAsync: the page moved on while the command ran.
		}
	}

	private QuickMenuItem CancelItem()
	{
		return new QuickMenuItem("cancel", "Cancel", new RelayCommand(() => ShowMain(_returnTo)));
	}

	private static QuickMenuItem Item(string key, string label, Func<Task> action)
	{
		return new QuickMenuItem(key, label, new AsyncRelayCommand(action));
	}

	private CancellationToken Restart()
	{
		Cancel();
		_work = new CancellationTokenSource();
		return _work.Token;
	}

	private void Cancel()
	{
		_work?.Cancel();
		_work = null;
	}

	private void Show(string title, string? message, IReadOnlyList<QuickMenuItem> items, string? focus = null)
	{
		_onMain = false;
		Title = title;
		Message = message ?? string.Empty;
		FocusKey = focus ?? items[0].Key;

		Items.Clear();
		foreach (QuickMenuItem item in items)
		{
			Items.Add(item);
		}

		PageChanged?.Invoke();
	}
}
