/*
 * Describes one scanned game; AutomaticExecutable keeps the chooser's pick, so UsesChosenProgram
 * turns true once an override swaps Executable.
 */
namespace ZaldeTro.Core;

public record Game(string Id, string Title, string Folder, string Executable, string? CoverPath)
{
    public string AutomaticExecutable { get; init; } = Executable;
    public string LaunchOptions { get; init; } = string.Empty;
    public string? SaveFolder { get; init; }
    public bool UsesChosenProgram =>
        !string.Equals(Executable, AutomaticExecutable, StringComparison.OrdinalIgnoreCase);
}
