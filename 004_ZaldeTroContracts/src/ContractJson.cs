using System.Text.Json;

namespace ZaldeTro.Contracts;

/// <summary>The one set of JSON options layout documents are serialized with.</summary>
public static class ContractJson
{
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web);
}
