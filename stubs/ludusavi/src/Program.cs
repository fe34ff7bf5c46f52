// Stands in for Ludusavi, the save backup tool Core runs as tools/ludusavi/ludusavi.exe (shared/HUB.md §2):
// `find`, `backup` (also `--preview`) and `restore` in API mode, with the flags LudusaviRunner passes.
using ZaldeTro.Ludusavi;

try
{
    var arguments = Arguments.Parse(args);
    var catalog = Catalog.Load(arguments.ConfigFolder);
    return arguments.Command switch
    {
        "find" => Commands.Find(arguments, catalog),
        "backup" => Commands.Backup(arguments, catalog),
        _ => Commands.Restore(arguments),
    };
}
catch (UsageException e)
{
    Console.Error.WriteLine($"error: {e.Message}");
    return 2;
}
catch (StubException e)
{
    Console.Error.WriteLine($"error: {e.Message}");
    return 1;
}

namespace ZaldeTro.Ludusavi
{
    /// <summary>A command line the stand-in does not understand.</summary>
    public sealed class UsageException(string message) : Exception(message);

    /// <summary>A run that cannot go on, such as a config that cannot be read.</summary>
    public sealed class StubException(string message) : Exception(message);
}
