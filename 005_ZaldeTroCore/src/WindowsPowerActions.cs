using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace ZaldeTro.Core;

/// <summary>
/// Sleep, restart and shut down on Windows. Sleeping goes through powrprof's <c>SetSuspendState</c>;
/// restarting and shutting down go through shutdown.exe with no delay.
/// </summary>
public sealed class WindowsPowerActions(IProcessRunner runner) : IPowerActions
{
    public Task<bool> RunAsync(PowerAction action, CancellationToken ct) => action switch
    {
        PowerAction.Sleep => Task.Run(Sleep, ct),
        PowerAction.Restart => ShutdownAsync("/r", ct),
        _ => ShutdownAsync("/s", ct),
    };

    [DllImport("powrprof.dll")]
    static extern bool SetSuspendState(bool hibernate, bool force, bool disableWakeEvent);

    /// <summary>
    /// Puts the PC to sleep through powrprof and reports whether Windows took it.
    /// </summary>
    public bool Sleep() => SetSuspendState(false, false, false);

    async Task<bool> ShutdownAsync(string mode, CancellationToken ct)
    {
        try
        {
            return await runner.RunAsync("shutdown.exe", [mode, "/t", "0"],
                Environment.SystemDirectory, ct) == 0;
        }
        catch (Exception ex) when (ex is Win32Exception or IOException or InvalidOperationException)
        {
            return false;
        }
    }
}
