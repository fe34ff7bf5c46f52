/*
 * Immutable records for setup choices: an entity's id and name, plus lists with an optional error.
 */
namespace ZaldeTro.Contracts;

public record HaEntityChoice(string Id, string Name);

public record HomeAssistantChoices(string? Error, IReadOnlyList<HaEntityChoice> TvEntities, IReadOnlyList<string> Inputs);
