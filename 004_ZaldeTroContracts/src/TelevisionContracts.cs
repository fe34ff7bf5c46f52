/*
 * Immutable records for television status, on and off requests, and player and input lists with an
 * optional error.
 */
namespace ZaldeTro.Contracts;

public record TelevisionStatus(bool Available, string Input, bool HomeAssistantReady = false);

/// <summary>
/// Both fields default to null, so either may be omitted.
/// </summary>
public record TelevisionOnRequest(string? Input = null, string? Entity = null);
public record TelevisionOffRequest(string? Entity = null);
public record TelevisionPlayers(string? Error, IReadOnlyList<HaEntityChoice> Players);
public record TelevisionInputs(string? Error, IReadOnlyList<string> Inputs);
