namespace ZaldeTro.Core;

/// <summary>What the family home server's address is written as, so "myserver" and
/// "http://myserver/" are recognised as the same thing.</summary>
public static class ServerAddress
{
    /// <summary>The address in a form the rest of the app can build requests from.
    /// Returns nothing for something that is not a web address at all.
    ///
    /// An address with no scheme gets http:// put on the front, because that is how a
    /// home server on this person's own network is written. https:// goes through
    /// unchanged - turning it into http:// would quietly downgrade what they asked
    /// for.</summary>
    public static string? Normalize(string? input)
    {
        string address = input?.Trim() ?? string.Empty;
        if (address.Length == 0) return null;
        if (!address.Contains("://", StringComparison.Ordinal)) address = "http://" + address;
        if (!Uri.TryCreate(address, UriKind.Absolute, out Uri? uri) ||
            uri.Scheme is not ("http" or "https"))
            return null;
        if (uri.Host.Length == 0) return null;

        // Kept with its path, cut off before the query and the fragment, so the address
        // can't carry either into what the app joins paths onto. Trimmed of a slash at
        // the end, so a path joined on doesn't make a double slash.
        return uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
    }

    /// <summary>The same address with a trailing /api cut off.</summary>
    public static string WithoutApi(string url)
    {
        string trimmed = url.TrimEnd('/');
        return trimmed.EndsWith("/api", StringComparison.OrdinalIgnoreCase)
            ? trimmed[..^4]
            : trimmed;
    }
}
