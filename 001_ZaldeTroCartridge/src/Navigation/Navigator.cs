using ZaldeTro.Cartridge.Services;
using ZaldeTro.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;

namespace ZaldeTro.Cartridge.Navigation;

/// <summary>
/// Creates view models, asks them to load, and tracks the back stack. The base root is the
/// bottom of the stack, so returning to it tears every pushed screen down.
/// Only the top screen is current. Screens are reactivated when they become current again.
/// </summary>
public sealed class Navigator : ObservableObject
{
    private readonly ScreenFactory _create;
    private readonly ProfileSwitcher _profile;
    private readonly System.Collections.Generic.List<ScreenViewModel> _stack = new();
    private ScreenViewModel? _current;

    public Navigator(ScreenFactory create, ProfileSwitcher profile)
    {
        _create = create;
        _profile = profile;
        profile.ChangeRequested += ReturnToRootAsync;
    }

    public ScreenViewModel? Current
    {
        get => _current;
        private set
        {
            SetProperty(ref _current, value);
            OnPropertyChanged(nameof(CanGoBack));
        }
    }

    public bool CanGoBack => _stack.Count > 1;

    /// <summary>Whether a screen transition is already running.</summary>
    public bool IsBusy => _turn.IsBusy;

    private readonly OneAtATime _turn = new();
    public System.Threading.Tasks.Task PushAsync<T>(params object[] arguments)
        where T : ScreenViewModel => PushAsync<T>(true, arguments);

    /// <summary>
    /// Adds a screen, making it current only when <paramref name="show"/> is true.
    /// </summary>
    public System.Threading.Tasks.Task PushAsync<T>(bool show, params object[] arguments)
        where T : ScreenViewModel => _turn.TryRunAsync(async () =>
        {
            var screen = (T)_create(typeof(T), arguments);
            screen.Attach(_profile);
            await screen.ActivateAsync();
            _stack.Add(screen);
            if (show) Current = screen;
        });

    /// <summary>
    /// The screen that will be shown: the top of the stack.
    /// </summary>
    public ScreenViewModel? Top => _stack.LastOrDefault();

    /// <summary>
    /// Makes the stacked screen current when nothing is current yet. Shows nothing when the
    /// stack is empty.
    /// </summary>
    public void ShowTop()
    {
        if (Current is null) Current = Top;
    }

    public System.Threading.Tasks.Task ReturnToRootAsync() =>
        !CanGoBack ? System.Threading.Tasks.Task.CompletedTask : _turn.TryRunAsync(async () =>
        {
            await _stack[^1].LeaveAsync();
            await _stack[0].ActivateAsync();
            foreach (var screen in _stack.Skip(1)) screen.Close();
            _stack.RemoveRange(1, _stack.Count - 1);
            Current = _stack[0];
        });

    /// <summary>
    /// B behaviour: the current screen may handle it itself; otherwise a pushed screen
    /// leaves, and the root screen does nothing.
    /// </summary>
    public async System.Threading.Tasks.Task<bool> BackAsync()
    {
        if (IsBusy || (Current?.TryHandleBack() ?? false)) return true;
        if (!CanGoBack) return false;
        await _turn.TryRunAsync(async () =>
        {
            await _stack[^1].LeaveAsync();
            var previous = _stack[^2];
            await previous.ActivateAsync();
            _stack[^1].Close();
            _stack.RemoveAt(_stack.Count - 1);
            Current = previous;
        });
        return true;
    }
}
