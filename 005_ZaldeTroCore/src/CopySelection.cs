using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>One copy to make: whose it came from, and the name it goes in under.</summary>
public record CopySelection(
    KnownPerson From, HouseholdPlaythrough Source, string Name);
