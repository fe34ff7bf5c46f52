using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ZaldeTro.Core;

/// <summary>Command-line shape passed to the consent-elevated child process.</summary>
/// <remarks>
/// `disable` writes zero. `restore` carries the prior value - or that the value was absent.
/// </remarks>
public static class NativeNavigationCommand
{
    // Argument text shared by the parent and the elevated child.
    const string Prefix = "--native-navigation=", RestorePrefix = "restore:", DisableWord = "disable", AbsentWord = "absent";
    public const string Disable = Prefix + DisableWord;
    public static string Restore(int? prior) =>
        Prefix + RestorePrefix + (prior is { } value ? value.ToString(CultureInfo.InvariantCulture) : AbsentWord);

    public static bool IsRequested(IReadOnlyList<string> args) => args.Any(a => a.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase));

    /// <summary>Interprets one argument, refusing a request it was not given exactly.</summary>
    public static NativeNavigationOperation? TryParse(IReadOnlyList<string> args)
    {
        // Anything but a single exact argument is refused.
        if (args.Count != 1 || !args[0].StartsWith(Prefix, StringComparison.Ordinal)) return null;
        var request = args[0][Prefix.Length..];
        if (request == DisableWord) return new NativeNavigationOperation(false, null);
        if (!request.StartsWith(RestorePrefix, StringComparison.Ordinal)) return null;

        var prior = request[RestorePrefix.Length..];
        if (prior == AbsentWord) return new NativeNavigationOperation(true, null);
        return int.TryParse(prior, NumberStyles.Integer, CultureInfo.InvariantCulture, out var restored)
            ? new(true, restored)
            : null;
    }
}

/// <summary>A parsed native-navigation request: restore a recorded value, or finish with it disabled.</summary>
public sealed record NativeNavigationOperation(bool Restore, int? Prior);
