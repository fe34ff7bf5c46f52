namespace ZaldeTro.Core;

using ZaldeTro.Contracts;
using System.Text.Json.Serialization;

/// <summary>A profile this device has met: enough to show it on the profile picker and to treat its PIN on its own.</summary>
public record KnownPerson(string ServerUrl, Guid UserId, string Name, string ProfileId, bool HasPin, PinVerifier? Pin, IReadOnlyList<HouseholdPlaythrough> Playthroughs)
{
    [JsonIgnore]
    public string Key => AccountKey.Of(ServerUrl, UserId);
    public Account AsAccount() => new(ServerUrl, UserId, Name, string.Empty, false, DeviceName.Current, ProfileId);
}

public record HouseholdData(IReadOnlyList<KnownPerson> People);
