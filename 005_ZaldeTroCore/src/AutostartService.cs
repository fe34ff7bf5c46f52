/*
 * Manages a per-channel autostart entry through IRunKey. The value name is ZaldeTro plus the
 * channel name, and the stored command launches the current executable with --background and,
 * optionally, --open-cartridge. MigrateOldValue moves an entry from the RalnodorKit-prefixed name
 * to the current one, keeping its open-cartridge choice.
 */
using System;

namespace ZaldeTro.Core;

public sealed class AutostartService(IRunKey runKey, AppChannel channel)
{
    private string ValueName => "ZaldeTro" + channel.Name;
    private string OldValueName => "RalnodorKit" + channel.Name;

    public bool IsEnabled
    {
        get
        {
            var value = runKey.Read(ValueName);
            // An empty string counts as disabled, the same as a missing value.
            return value is not null && value.Length > 0;
        }
    }

    public void MigrateOldValue()
    {
        var old = runKey.Read(OldValueName);
        if (old is null || old.Length <= 0) return;
        // The flag is true when the old command contained LaunchArguments.OpenCartridge, ignoring
        // case.
        Set(true, old.Contains(LaunchArguments.OpenCartridge, StringComparison.OrdinalIgnoreCase));
        runKey.Delete(OldValueName);
    }

    public bool CanEnable
    {
        get
        {
            var path = Environment.ProcessPath;
            return path is not null && path.Length > 0;
        }
    }

    public void Set(bool enabled, bool openCartridge)
    {
        if (!enabled)
        {
            runKey.Delete(ValueName);
            return;
        }
        var path = Environment.ProcessPath;
        // Without a process path, enabling writes nothing and leaves any existing value in place.
        if (path is { Length: > 0 })
            runKey.Write(ValueName, Command(path, openCartridge));
    }

    /// <summary>
    /// Quotes the path so spaces in it don't split the command into several arguments.
    /// </summary>
    private static string Command(string path, bool openCartridge) =>
        openCartridge ? $"\"{path}\" --background --open-cartridge" : $"\"{path}\" --background";
}
