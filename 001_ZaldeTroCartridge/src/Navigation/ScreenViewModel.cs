using ZaldeTro.Cartridge.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace ZaldeTro.Cartridge.Navigation;

/// <summary>
/// One screen: the view model with explicit lifetime methods.
/// </summary>
public abstract class ScreenViewModel : ObservableObject
{
    /// <summary>
    /// Cancelled when the screen is closed; screen-owned work derives from it.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();

    /// <summary>The named control that wants focus when this screen is shown.
    /// Null means leave focus wherever the page put it.</summary>
    public string? FocusKey { get; set; }

    /// <summary>
    /// The profile switcher, reachable from every screen. Set by the navigator when it
    /// creates the screen.
    /// </summary>
    public ProfileSwitcher Profile =>
        _profile ?? throw new System.InvalidOperationException(
            "The screen is not shown by the navigator yet.");

    internal void Attach(ProfileSwitcher profile) => _profile = profile;
    private ProfileSwitcher? _profile;

    /// <summary>Raised when the screen wants a named control focused later.</summary>
    public event System.Action<string>? FocusRequested;

    protected void RequestFocus(string key)
    {
        FocusKey = key;
        FocusRequested?.Invoke(key);
    }

    protected System.Threading.CancellationToken Lifetime => _lifetime.Token;

    /// <summary>Called when the screen is pushed or becomes current again. This is where
    /// the screen loads its data.</summary>
    public virtual System.Threading.Tasks.Task ActivateAsync() => System.Threading.Tasks.Task.CompletedTask;

    /// <summary>
    /// True while the screen needs digit keys for its own input.
    /// </summary>
    public virtual bool CapturesDigits => false;

    /// <summary>
    /// B behaviour of the screen itself. Returning false lets the navigator pop a pushed
    /// screen, and at the base level does nothing.
    /// </summary>
    public virtual bool TryHandleBack() => false;

    /// <summary>Called on the top screen just before it leaves.</summary>
    public virtual System.Threading.Tasks.Task LeaveAsync() => System.Threading.Tasks.Task.CompletedTask;

    /// <summary>
    /// Cancels screen-owned work when the screen leaves the stack.
    /// </summary>
    public void Close() => _lifetime.Cancel();
}
