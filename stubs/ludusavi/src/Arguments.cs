// Stands in for Ludusavi's command line: exactly the commands and flags LudusaviRunner passes.
namespace ZaldeTro.Ludusavi;

/// <summary>One command line: the command, its flags and values, and the game names.</summary>
public sealed record Arguments(string Command, IReadOnlySet<string> Flags,
    IReadOnlyDictionary<string, string> Values, IReadOnlyList<string> Names)
{
    private static readonly string[] Global = ["--config", "--no-manifest-update"];

    /// <summary>What each command accepts besides the global options.</summary>
    private static readonly Dictionary<string, string[]> Accepted = new()
    {
        ["find"] = ["--api", "--normalized", "--backup"],
        ["backup"] = ["--api", "--preview", "--force", "--no-cloud-sync", "--format", "--path"],
        ["restore"] = ["--api", "--force", "--no-cloud-sync", "--path"],
    };

    private static readonly string[] WithValue = ["--config", "--format", "--path"];

    public bool Has(string flag) => Flags.Contains(flag);

    /// <summary>The folder holding config.yaml and manifest.yaml; Ludusavi's own folder when none is given.</summary>
    public string ConfigFolder => Values.GetValueOrDefault("--config") ??
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ludusavi");

    /// <summary>Where backups are written to and restored from.</summary>
    public string BackupPath => Values.GetValueOrDefault("--path") ??
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "ludusavi-backup");

    public static Arguments Parse(IReadOnlyList<string> args)
    {
        string? command = null;
        var flags = new HashSet<string>();
        var values = new Dictionary<string, string>();
        var names = new List<string>();
        var options = new List<string>();
        for (int i = 0; i < args.Count; i++)
        {
            string arg = args[i];
            if (!arg.StartsWith("--"))
            {
                if (command is null)
                {
                    command = Accepted.ContainsKey(arg) ? arg : throw new UsageException($"unknown command '{arg}'");
                }
                else
                {
                    names.Add(arg);
                }
                continue;
            }

            options.Add(arg);
            if (!WithValue.Contains(arg))
            {
                flags.Add(arg);
            }
            else if (i + 1 < args.Count)
            {
                values[arg] = args[++i];
            }
            else
            {
                throw new UsageException($"'{arg}' needs a value");
            }
        }

        if (command is null)
        {
            throw new UsageException("no command given (find, backup or restore)");
        }
        if (options.FirstOrDefault(o => !Global.Contains(o) && !Accepted[command].Contains(o)) is { } unknown)
        {
            throw new UsageException($"'{unknown}' is not an option of '{command}'");
        }
        if (values.GetValueOrDefault("--format", "simple") != "simple")
        {
            throw new UsageException("this stand-in writes only the simple format");
        }
        return new Arguments(command, flags, values, names);
    }
}
