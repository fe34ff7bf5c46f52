namespace ZaldeTro.Core;

/// <summary>What a spawned command printed, and how it ended.</summary>
public record CommandOutput(int ExitCode, string Text);
