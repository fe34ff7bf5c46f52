using System.Security.Cryptography;
using System.Text;

namespace ZaldeTro.Core;

/// <summary>
/// PKCE (RFC 7636) material for the OAuth flow.
///
/// The flow avoids putting the client secret where a desktop app must not keep it: the
/// app invents a secret on each login, sends the server a one-way copy of it, and later
/// reveals the secret itself. The server only ever sees the copy until then.
/// </summary>
public static class Pkce
{
    /// <summary>Mints the secret the app sends the server.</summary>
    public static string NewVerifier() => Random(32);

    /// <summary>Mints the value the redirect must carry back, so the app can confirm it
    /// received the redirect it asked for and not one planted by something else that
    /// guessed where the callback was going.</summary>
    public static string NewState() => Random(24);

    /// <summary>Turns the secret into the one-way copy the server keeps until the app
    /// reveals the secret itself.</summary>
    public static string Challenge(string verifier)
    {
        using var sha = SHA256.Create();
        return Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
    }

    private static string Random(int bytes)
    {
        byte[] data = new byte[bytes];
        RandomNumberGenerator.Fill(data);
        return Base64Url(data);
    }

    private static string Base64Url(byte[] data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
