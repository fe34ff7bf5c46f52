/*
 * Implements IRunKey by storing string values under the current user's Run key in the Windows
 * registry.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace ZaldeTro.Core;

[SupportedOSPlatform("windows")]
public sealed class RegistryRunKey : IRunKey
{
    private const string Path = @"Software\Microsoft\Windows\CurrentVersion\Run";

    public string? Read(string name)
    {
        using var key = Registry.CurrentUser.OpenSubKey(Path);
        // A missing key, a missing value and a non-string value all read as null.
        return key?.GetValue(name) as string;
    }

    public void Write(string name, string command)
    {
        // CreateSubKey opens the key for writing and creates it if it is absent.
        using var key = Registry.CurrentUser.CreateSubKey(Path);
        key.SetValue(name, command);
    }

    public void Delete(string name)
    {
        // Opens the key writable. A missing key or missing value makes the delete do nothing.
        using var key = Registry.CurrentUser.OpenSubKey(Path, true);
        key?.DeleteValue(name, throwOnMissingValue: false);
    }
}
