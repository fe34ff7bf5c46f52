/*
 * Reads, writes and deletes one DWORD value in the 64-bit view of a registry hive, opening the
 * base key afresh on every call and disposing each key it opens.
 */
namespace ZaldeTro.Core;

/// <summary>One REG_DWORD value beneath a registry key, the shape every setting this host writes or reads has.</summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
public abstract class RegistryDwordValue(Microsoft.Win32.RegistryHive hive, string key, string value) : IDwordSetting
{
    public int? Read()
    {
        using var sub = Open(false);
        // A missing key, a missing value or a value of any other type reads as null.
        return sub?.GetValue(value) as int?;
    }

    public void Write(int data)
    {
        using var root = Root();
        // CreateSubKey opens the key when it exists and creates any missing part of the path
        // otherwise.
        using var sub = root.CreateSubKey(key);
        sub.SetValue(value, data, Microsoft.Win32.RegistryValueKind.DWord);
    }

    public void Delete()
    {
        using var sub = Open(true);
        if (sub is null)
        {
            return;
        }

        // Passing false means an already absent value is not an error.
        sub.DeleteValue(value, false);
    }

    private Microsoft.Win32.RegistryKey? Open(bool writable)
    {
        using var root = Root();
        return root.OpenSubKey(key, writable);
    }

    private Microsoft.Win32.RegistryKey Root() => Microsoft.Win32.RegistryKey.OpenBaseKey(hive, Microsoft.Win32.RegistryView.Registry64);
}
