namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

/// <summary>The answer to a PIN entered for a profile.</summary>
public record PinOutcome(PinResult Result, string? Message = null, Account? Account = null)
{
    /// <summary>Said for 401 and for a verifier that does not match, so the two look the same.</summary>
    public const string WrongPinText = "Wrong PIN. Try again.";

    public bool IsAccepted => Result == PinResult.Accepted;
}

/// <summary>Deciding whether the PIN entered for a profile is right.</summary>
/// <remarks>
/// <para>
/// A profile this device already holds a session for is accepted as it is. Otherwise the server
/// checks the PIN when it can be reached; when it cannot, the known device record is used, and
/// without one the player is asked to connect.
/// </para>
/// </remarks>
public sealed class PinSignIn(AccountStore accounts, PinClient pins, SignInService signIn, PendingSync pending)
{
    public async Task<PinOutcome?> CheckAsync(ProfileChoice choice, string pin, bool online, CancellationToken ct)
    {
        if (choice.HasSession)
        {
            return new PinOutcome(PinResult.Accepted, Account: choice.Account!);
        }

        if (online && await OnlineAsync(choice, pin, ct) is { } answer)
        {
            return answer;
        }

        return Offline(choice, pin);
    }

    private async Task<PinOutcome?> OnlineAsync(ProfileChoice choice, string pin, CancellationToken ct)
    {
        var device = (await accounts.ListAsync(ct)).FirstOrDefault(a => a.ServerUrl == choice.ServerUrl);
        if (device is null)
        {
            return null;
        }

        var signedIn = await pins.SignInAsync(device, choice.UserId, pin, ct);
        if (signedIn.Value is { } login)
        {
            var account = await RememberAsync(choice, login, ct);
            return new PinOutcome(PinResult.Accepted, Account: account);
        }

        return signedIn.Status switch
        {
            ApiStatus.Unreachable => null,
            401 => new PinOutcome(PinResult.WrongPin, PinOutcome.WrongPinText),
            429 => new PinOutcome(PinResult.Locked, signedIn.Error),
            _ => new PinOutcome(PinResult.Unavailable, signedIn.Error),
        };
    }

    private async Task<Account> RememberAsync(ProfileChoice choice, LoginResponse login, CancellationToken ct)
    {
        var account = await signIn.RememberAsync(choice.ServerUrl, login, ct);
        await pending.FlushAsync(account, ct);
        return account;
    }

    private static PinOutcome Offline(ProfileChoice choice, string pin)
    {
        if (choice.Pin is null)
        {
            return new PinOutcome(PinResult.Unavailable, $"Connect to the server to sign in as {choice.Name}.");
        }

        return PinCodes.Matches(choice.Pin, pin)
            ? new PinOutcome(PinResult.Accepted)
            : new PinOutcome(PinResult.WrongPin, PinOutcome.WrongPinText);
    }
}
