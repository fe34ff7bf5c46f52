namespace ZaldeTro.Core;

/// <summary>Flags the system launches a client with, and the option values they carry.</summary>
public static class LaunchArguments
{
    /// <summary>Launch in the background.</summary>
    public const string Background = "--background";

    /// <summary>Cartridge to open at start-up.</summary>
    public const string OpenCartridge = "--open-cartridge";

    public static bool Has(IReadOnlyList<string> args, string flag) =>
        args.Contains(flag, StringComparer.OrdinalIgnoreCase);

    /// <summary>The value following an option, or null when the option is absent or last.</summary>
    public static string? ValueOf(IReadOnlyList<string> args, string option)
    {
        for (var i = 0; i < args.Count - 1; i++)
        {
            if (string.Equals(args[i], option, StringComparison.OrdinalIgnoreCase))
            {
                return args[i + 1];
            }
        }

        return null;
    }
}
