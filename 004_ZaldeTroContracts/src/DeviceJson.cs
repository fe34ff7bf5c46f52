using System.Text.Json;

namespace ZaldeTro.Contracts;

/// <summary>The wire format of a device channel message.</summary>
public static class DeviceJson
{
    static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };

    public static string Write(DeviceMessage message) => JsonSerializer.Serialize(message, Options);

    /// <summary>Null when the text is not a device message; callers treat that as a malformed frame.</summary>
    public static DeviceMessage? Read(string text)
    {
        try
        {
            return JsonSerializer.Deserialize<DeviceMessage>(text, Options);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>A type-only message with no body.</summary>
    public static DeviceMessage Of(string type) => new(type, null, null, null, null);
}
