// Stands in for: the Windows registry, for the values the app keeps there (Core's RegistryRunKey and
// RegistryDwordValue).
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZaldeTro.WindowsStandIns;

/// <summary>
/// Registry values in one JSON file: <c>{ "&lt;key path&gt;": { "&lt;value name&gt;": value } }</c>. Read afresh on
/// every call and replaced whole on every change, so what another process or a hand edit leaves is seen.
/// Like the registry, a missing value reads as nothing and deleting one that is not there is no error.
/// </summary>
public sealed class StandInRegistry(string file)
{
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    private readonly Lock _gate = new();

    public JsonNode? Read(string key, string name)
    {
        lock (_gate) return Load()[key]?[name]?.DeepClone();
    }

    public void Write(string key, string name, JsonNode value)
    {
        lock (_gate)
        {
            var all = Load();
            if (all[key] is not JsonObject values) all[key] = values = new JsonObject();
            values[name] = value;
            Save(all);
        }
    }

    public void Delete(string key, string name)
    {
        lock (_gate)
        {
            var all = Load();
            if (all[key] is JsonObject values && values.Remove(name)) Save(all);
        }
    }

    private JsonObject Load() =>
        File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) as JsonObject ?? new JsonObject() : new JsonObject();

    private void Save(JsonObject all)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
        var fresh = $"{file}.{Environment.ProcessId}.tmp";
        File.WriteAllText(fresh, all.ToJsonString(Indented));
        File.Move(fresh, file, overwrite: true);
    }
}
