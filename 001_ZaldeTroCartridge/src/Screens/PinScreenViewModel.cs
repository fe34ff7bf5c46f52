using ZaldeTro.Cartridge.Input;
using ZaldeTro.Cartridge.Navigation;
using ZaldeTro.Cartridge.Services;
using ZaldeTro.Core;
using ZaldeTro.Ui;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZaldeTro.Cartridge.Screens;

/// <summary>
/// The access PIN screen: digits in, verified through the shared
/// <see cref="PinFlow"/>. On success it closes back via
/// <see cref="PickNavigation.FinishAsync"/>; on failure it clears and shows
/// the error. While open, digits are captured by this screen
/// (<see cref="CapturesDigits"/>).
/// </summary>
public sealed partial class PinScreenViewModel : ScreenViewModel
{
    private readonly PinPrompt _prompt;
    private readonly PinFlow _flow;
    private readonly ControllerKinds _kinds;
    private readonly PickNavigation _navigation;

    /// <summary>The shared entry's art family (live-bound to controller kind).</summary>
    [ObservableProperty]
    private InputFamily _family;

    /// <summary>The entry's two-way <c>Digits</c> binding target.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsError))]
    private string _pin = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError), nameof(IsError))]
    private string _error = string.Empty;

    public PinScreenViewModel(
        PinPrompt prompt,
        PinFlow flow,
        ControllerKinds kinds,
        PickNavigation navigation)
    {
        _prompt = prompt;
        _flow = flow;
        _kinds = kinds;
        _navigation = navigation;
        Family = kinds.Current;
        FocusKey = "pin";
        kinds.Changed += OnKindChanged;
        Lifetime.Register(() => kinds.Changed -= OnKindChanged);
    }

    /// <summary>Digits type into the entry.</summary>
    public override bool CapturesDigits => true;

    public string Title => $"Enter PIN for {_prompt.Choice.Name}";

    public string Subtitle =>
        _prompt.Step == AccessStep.PinOffline
            ? "No connection to the server. Saves are kept on this PC and sent when you sign in online."
            : "Type your 4-digit PIN to sign in on this PC.";

    public bool HasError => Error.Length > 0;

    /// <summary>
    /// The entry keeps its red ring until the user types their next digit (which
    /// clears the error).
    /// </summary>
    public bool IsError => HasError && Pin.Length == 0;

    /// <summary>The Go glyph: verify the entered PIN.</summary>
    public async Task SubmitAsync()
    {
        if (Pin.Length != PinEntry.Length)
        {
            return;
        }

        var outcome = await _flow.SubmitAsync(_prompt, Pin, Lifetime);
        Pin = string.Empty;
        Error = outcome.IsAccepted ? string.Empty : outcome.Message ?? "Wrong PIN. Try again.";
        if (!outcome.IsAccepted)
        {
            return;
        }

        // Verified: close back in one step.
        await _navigation.FinishAsync(1);
    }

    public override bool TryHandleBack()
    {
        if (Pin.Length == 0)
        {
            return false;
        }

        Pin = Pin[..^1];
        return true;
    }

    partial void OnPinChanged(string value)
    {
        if (value.Length > 0)
        {
            Error = string.Empty;
        }
    }

    private void OnKindChanged() => Family = _kinds.Current;
}
