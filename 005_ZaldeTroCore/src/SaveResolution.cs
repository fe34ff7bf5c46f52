using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>Everything needed to sync one game for one profile, resolved in one go.</summary>
/// <param name="Availability">Ready / NotSetUp / NoAccount, for which UI state to show.</param>
/// <param name="Context">The account, game and save location — present only when Ready.</param>
public sealed record SaveResolution(SaveAvailability Availability, SaveContext? Context);
