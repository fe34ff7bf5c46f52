// Stands in for: HKCU\Software\Microsoft\Windows\CurrentVersion\Run (Core's RegistryRunKey), the programs
// opened at sign-in. Nothing here opens anything at sign-in.
using System.Text.Json.Nodes;
using ZaldeTro.Core;

namespace ZaldeTro.WindowsStandIns;

public sealed class StandInRunKey(StandInRegistry registry) : IRunKey
{
    public const string Key = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run";

    // As the registry's own, a value that is not text reads as nothing.
    public string? Read(string name) =>
        registry.Read(Key, name) is JsonValue value && value.TryGetValue<string>(out var command) ? command : null;

    public void Write(string name, string command) => registry.Write(Key, name, JsonValue.Create(command));

    public void Delete(string name) => registry.Delete(Key, name);
}
