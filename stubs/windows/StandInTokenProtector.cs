// Stands in for: Windows data protection (DPAPI, Core's DpapiTokenProtector), which keeps the sign-in tokens.
using System.Runtime.Versioning;
using System.Security.Cryptography;
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

/// <summary>
/// Seals tokens with AES-GCM under a random key of this user's, kept in <paramref name="keyFile"/> that only
/// the user can read, the way DPAPI ties them to the Windows account. Made on first use. A sealed token is
/// the nonce, then the tag, then the ciphertext; one altered or sealed under another key will not open.
/// </summary>
[UnsupportedOSPlatform("windows")]
public sealed class StandInTokenProtector(string keyFile) : ITokenProtector
{
    private const int KeySize = 32, NonceSize = 12, TagSize = 16;

    private readonly Lazy<byte[]> _key = new(() => LoadOrCreate(keyFile));

    public byte[] Protect(byte[] data)
    {
        var sealedData = new byte[NonceSize + TagSize + data.Length];
        var nonce = sealedData.AsSpan(0, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(_key.Value, TagSize);
        aes.Encrypt(nonce, data, sealedData.AsSpan(NonceSize + TagSize), sealedData.AsSpan(NonceSize, TagSize));
        return sealedData;
    }

    public byte[] Unprotect(byte[] data)
    {
        if (data.Length < NonceSize + TagSize) throw new CryptographicException("This is not a sealed token.");
        var plain = new byte[data.Length - NonceSize - TagSize];
        using var aes = new AesGcm(_key.Value, TagSize);
        aes.Decrypt(data.AsSpan(0, NonceSize), data.AsSpan(NonceSize + TagSize), data.AsSpan(NonceSize, TagSize), plain);
        return plain;
    }

    // Written beside the key and moved into place, so a key file is never seen half written; when two
    // processes race, the first key stays.
    private static byte[] LoadOrCreate(string file)
    {
        if (!File.Exists(file))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!,
                UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var fresh = $"{file}.{Environment.ProcessId}.tmp";
            using (var stream = new FileStream(fresh, new FileStreamOptions
                   {
                       Mode = FileMode.Create, Access = FileAccess.Write,
                       UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite,
                   }))
            {
                stream.Write(RandomNumberGenerator.GetBytes(KeySize));
            }

            try
            {
                File.Move(fresh, file);
            }
            catch (IOException)
            {
                File.Delete(fresh);
            }
        }

        var key = File.ReadAllBytes(file);
        return key.Length == KeySize
            ? key
            : throw new CryptographicException($"{file} is not a token key. Delete it to start over; saved sign-ins are then lost.");
    }
}
