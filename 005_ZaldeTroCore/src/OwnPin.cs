namespace ZaldeTro.Core;

using ZaldeTro.Contracts;

/// <summary>Changes the signed-in player's own PIN, then refreshes the household cache.</summary>
public sealed class OwnPin(PinClient pins, HouseholdRefresher refresher)
{
    public const string NotFourDigits = "A PIN is 4 digits.";
    public const string Choose = "Choose a PIN";
    public const string Mismatch = "The PINs do not match.";

    /// <summary>Why a new PIN cannot be saved, or null while it can.</summary>
    public static string? Check(string pin, string confirm)
    {
        if (!PinCodes.IsValid(pin))
        {
            return NotFourDigits;
        }

        return pin == confirm ? null : Mismatch;
    }

    /// <summary>The server's refusal in its own words, or null once the new pin is this device's.</summary>
    public async Task<string?> SetAsync(Account account, string currentPin, string newPin, CancellationToken ct)
    {
        if (!PinCodes.IsValid(newPin))
        {
            return NotFourDigits;
        }

        var set = await pins.SetAsync(account, currentPin, newPin, ct);
        if (!set.IsOk)
        {
            return set.Problem;
        }

        await refresher.RefreshAsync(ct);
        return null;
    }
}
