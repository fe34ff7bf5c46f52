namespace ZaldeTro.Core;

using System.ComponentModel;
using System.Diagnostics;

/// <summary>
/// How a game launched from the console appears, by asking Windows which of its processes have a
/// window. A game is not found in a list of the ones we launched: Steam and Epic hand over to their
/// own client and the executable running on this display may have been started anywhere.
///
/// Matching is on the folder the process runs from.
/// </summary>
public sealed class WindowsGameWindows : IGameWindows
{
    public Task<bool> IsRunningAsync(Game game, CancellationToken ct)
        => Task.Run(() => InFolder(game).Count > 0, ct);

    public Task<bool> FocusAsync(Game game, CancellationToken ct)
        => Task.Run(() => WindowFocus.BringToFront(InFolder(game).FirstOrDefault(w => w != 0)), ct);

    public async Task<bool> CloseAsync(Game game, TimeSpan timeout, CancellationToken ct)
    {
        var running = await Task.Run(() => ProcessesOf(game), ct);

        try
        {
            foreach (var process in running)
            {
                TryClose(process);
            }

            using var limit = CancellationTokenSource.CreateLinkedTokenSource(ct);
            limit.CancelAfter(timeout);

            await Task.WhenAll(running.Select(p => p.WaitForExitAsync(limit.Token)));

            return true;
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            return false;
        }
        finally
        {
            foreach (var process in running)
            {
                process.Dispose();
            }
        }
    }

    private static void TryClose(Process process)
    {
        try
        {
            // Asks the window to close the way its own program normally would: it can be refused
            // (a dialog open for saving). Unsaved save data is the game's to lose, not ours to take.
            process.CloseMainWindow();
        }
        catch (Exception ex) when (ex is InvalidOperationException or Win32Exception)
        {
        }
    }

    private static List<nint> InFolder(Game game)
    {
        var processes = ProcessesOf(game);
        var windows = processes.Select(p => p.MainWindowHandle).ToList();

        foreach (var process in processes)
        {
            process.Dispose();
        }

        return windows;
    }

    private static List<Process> ProcessesOf(Game game)
    {
        var matched = new List<Process>();

        foreach (var process in Process.GetProcesses())
        {
            var path = PathOf(process);

            if (path is not null && AppFiles.IsInside(game.Folder, path))
            {
                matched.Add(process);
            }
            else
            {
                process.Dispose();
            }
        }

        return matched;
    }

    // MainModule is unreadable for a process that has exited and for some protected ones (csrss), and
    // reading it requires rights on a process, which an ordinary user has over their own.
    private static string? PathOf(Process process)
    {
        try
        {
            return process.MainModule?.FileName;
        }
        catch (Exception ex) when (ex is Win32Exception or InvalidOperationException or NotSupportedException)
        {
            return null;
        }
    }
}
