/*
 * Makes and recognises group ids: a "group-" prefix plus the first 20 characters of a hash of the
 * server URL and the member key.
 */
using System.Security.Cryptography;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

public static class GroupIds
{
    private const string Prefix = "group-";

    public static bool Is(string? id) => id is not null && id.StartsWith(Prefix, StringComparison.Ordinal) && SafeId.IsValid(id);

    public static string Of(string serverUrl, IEnumerable<Guid> members)
    {
        // Trimming the trailing slash and lowercasing give the same id for URLs that differ only
        // in those ways.
        var key = serverUrl.TrimEnd('/').ToLowerInvariant() + "|" + PlayGroups.Key(members);
        return Prefix + FileHash.OfText(key)[..20];
    }
}
