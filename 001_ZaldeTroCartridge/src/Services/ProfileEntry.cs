using ZaldeTro.Core;

namespace ZaldeTro.Cartridge.Services;

/// <summary>How the cartridge lets a profile into the console: answer what its
/// server asks, then activate.</summary>
public sealed class ProfileEntry
{
    private readonly ProfileOpener _opener;
    private readonly ProfileStore _profiles;
    private readonly ProfileSelection _selection;
    private readonly PadTurns _turns;

    public ProfileEntry(ProfileOpener opener, ProfileStore profiles, ProfileSelection selection, PadTurns turns)
    {
        _opener = opener;
        _profiles = profiles;
        _selection = selection;
        _turns = turns;
    }

    public PadTurns Turns => _turns;

    /// <summary>Asks which step the profile needs. When none is pending the profile is
    /// activated at once; otherwise the caller acts on the answer.</summary>
    public async Task<AccessStep> BeginAsync(ProfileChoice choice, CancellationToken ct)
    {
        var step = await _opener.StepForAsync(choice, ct);
        if (step == AccessStep.Play) await ActivateAsync(choice, ct);
        return step;
    }

    /// <summary>On the first turn, selects the profile's account and remembers the
    /// profile as last used; then completes the turn with it.</summary>
    public async Task ActivateAsync(ProfileChoice choice, CancellationToken ct)
    {
        if (_turns.IsFirst)
        {
            if (choice.Account is { } account) await _selection.SelectAsync(account, ct);
            await _profiles.SetLastUsedAsync(choice.ProfileId, ct);
        }
        _turns.Complete(choice.ToProfile());
    }
}
