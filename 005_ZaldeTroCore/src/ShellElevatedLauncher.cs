namespace ZaldeTro.Core;

/// <summary>
/// Runs another copy of this executable elevated via UAC <c>runas</c>, waiting for it. A declined prompt or a failed start
/// comes back as <c>false</c> rather than an exception, so nothing retries on its own.
/// </summary>
public sealed class ShellElevatedLauncher : IElevatedLauncher
{
    /// <remarks>Built separately so its shape is checkable without spawning a process.</remarks>
    public static System.Diagnostics.ProcessStartInfo StartInfoFor(string program, string argument) =>
        new(program, argument) { UseShellExecute = true, Verb = "runas" };

    public async Task<bool> RunAsync(string argument, CancellationToken ct)
    {
        if (Environment.ProcessPath is not { Length: > 0 } program)
        {
            return false;
        }

        try
        {
            using var process = System.Diagnostics.Process.Start(StartInfoFor(program, argument));
            if (process is null)
            {
                return false;
            }
            await process.WaitForExitAsync(ct);
            return process.ExitCode is 0;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }
}
