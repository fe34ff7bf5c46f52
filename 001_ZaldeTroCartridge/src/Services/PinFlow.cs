using ZaldeTro.Core;

namespace ZaldeTro.Cartridge.Services;

/// <summary>Checks a PIN and, when it is accepted, activates the profile with the
/// account the check returned.</summary>
public sealed class PinFlow
{
    private readonly PinSignIn _pins;
    private readonly ProfileEntry _entry;

    public PinFlow(PinSignIn pins, ProfileEntry entry)
    {
        _pins = pins;
        _entry = entry;
    }

    public async Task<PinOutcome> SubmitAsync(PinPrompt prompt, string pin, CancellationToken ct)
    {
        var outcome = await _pins.CheckAsync(prompt.Choice, pin, online: prompt.Step == AccessStep.PinOnline, ct)
            ?? new PinOutcome(PinResult.Unavailable, $"Connect to the server to sign in as {prompt.Choice.Name}.");
        if (outcome.IsAccepted)
            await _entry.ActivateAsync(prompt.Choice with { Account = outcome.Account ?? prompt.Choice.Account }, ct);
        return outcome;
    }
}

/// <summary>A picked profile and the PIN step it must pass.</summary>
public record PinPrompt(ProfileChoice Choice, AccessStep Step);
