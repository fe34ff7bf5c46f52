using System.Security.Cryptography;

namespace ZaldeTro.Contracts;

/// <summary>
/// The pin code, and how one is checked: PBKDF2 with a per-pin salt, so the pin is
/// never stored plain and a pin guess costs a strengthened hash each try. Not SHA-256 directly - a 10,000-value
/// pin space would crack that instantly.
/// </summary>
public static class PinCodes
{
    public const int Length = 4;

    public const int DefaultIterations = 600_000;

    private const int SaltBytes = 16;

    private const int HashBytes = 32;

    /// <summary>A pin is exactly <see cref="Length"/> decimal digits.</summary>
    public static bool IsValid(string? pin) => pin is { Length: Length } && pin.All(c => c is >= '0' and <= '9');

    /// <summary>A verifier for the pin, with a fresh salt and the current iteration count.</summary>
    public static PinVerifier Create(string pin, int iterations = DefaultIterations)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltBytes);
        return new PinVerifier(Convert.ToBase64String(salt), iterations, Convert.ToBase64String(Derive(pin, salt, iterations)));
    }

    /// <summary>Whether the pin is the one the verifier was made from - constant time.</summary>
    public static bool Matches(PinVerifier verifier, string pin)
    {
        try
        {
            var stored = Convert.FromBase64String(verifier.Hash);
            var salt = Convert.FromBase64String(verifier.Salt);
            return verifier.Iterations > 0 && CryptographicOperations.FixedTimeEquals(stored, Derive(pin, salt, verifier.Iterations));
        }
        catch (FormatException)
        {
            return false;
        }
    }

    private static byte[] Derive(string pin, byte[] salt, int iterations)
        => Rfc2898DeriveBytes.Pbkdf2(pin, salt, iterations, HashAlgorithmName.SHA256, HashBytes);
}
