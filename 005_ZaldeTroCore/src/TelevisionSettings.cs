namespace ZaldeTro.Core;

/// <summary>
/// What this appliance does with a television.
/// </summary>
public sealed record TelevisionSettings(bool TurnOnWhenOpening = false, bool TurnOffWhenClosing = false);

/// <summary>
/// A screen's own answer to the television. An empty entity leaves the choice of television to the server.
/// </summary>
public sealed record DisplayTelevision(string Entity = "", string Input = "");
