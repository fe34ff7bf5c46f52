using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace ZaldeTro.Core;

/// <summary>Windows DPAPI for each signed-in session key, held on this machine: it opens only under the same Windows account.</summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiTokenProtector : ITokenProtector
{
    public byte[] Protect(byte[] data) => ProtectedData.Protect(data, optionalEntropy: null, DataProtectionScope.CurrentUser);

    public byte[] Unprotect(byte[] data) => ProtectedData.Unprotect(data, optionalEntropy: null, DataProtectionScope.CurrentUser);
}
