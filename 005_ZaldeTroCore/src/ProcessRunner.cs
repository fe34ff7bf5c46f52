using System.Diagnostics;

namespace ZaldeTro.Core;

/// <summary>
/// The real <see cref="IProcessRunner"/> over <see cref="Process"/>.
/// </summary>
public sealed class ProcessRunner : IProcessRunner
{
    public async Task<int> RunAsync(
        string executable, IReadOnlyList<string> arguments, string workingDirectory, CancellationToken ct)
    {
        var info = Info(executable, arguments);
        info.WorkingDirectory = workingDirectory;

        using var process = Begin(info);
        await process.WaitForExitAsync(ct);
        return process.ExitCode;
    }

    public async Task<CommandOutput> CaptureAsync(
        string executable, IReadOnlyList<string> arguments, CancellationToken ct)
    {
        var info = Info(executable, arguments);
        info.CreateNoWindow = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;

        using var process = Begin(info);
        var captured = process.StandardOutput.ReadToEndAsync(ct);
        var errors = process.StandardError.ReadToEndAsync(ct);

        try
        {
            await process.WaitForExitAsync(ct);
        }
        catch (OperationCanceledException)
        {
            // Left running, this child holds the pipes and keeps ReadToEnd waiting out the hang it was
            // cancelled to escape.
            if (!process.HasExited)
            {
                process.Kill(entireProcessTree: true);
            }

            throw;
        }

        await errors;
        return new CommandOutput(process.ExitCode, await captured);
    }

    public int? Start(string fileName, IReadOnlyList<string> arguments, string workingDirectory, bool useShell)
    {
        var info = Info(fileName, arguments);
        info.WorkingDirectory = workingDirectory;

        // Through the shell, Start may hand the target to another process and return none, so there is no id.
        info.UseShellExecute = useShell;

        using var process = Process.Start(info);
        return process?.Id;
    }

    static ProcessStartInfo Info(string executable, IReadOnlyList<string> arguments)
    {
        var info = new ProcessStartInfo(executable) { UseShellExecute = false };
        foreach (var argument in arguments)
        {
            info.ArgumentList.Add(argument);
        }

        return info;
    }

    static Process Begin(ProcessStartInfo info) =>
        Process.Start(info) ?? throw new InvalidOperationException("The process did not start.");
}
