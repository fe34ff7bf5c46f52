using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// What leaving a game's session produced, for the UI and the background sync alike:
/// where the account stands and whether time to share with the group has appeared.
/// </summary>
public sealed record ExitOutcome(SaveAvailability Availability, bool TimeToGroup);

/// <summary>The session-exit work for a game's save and playtime.</summary>
public sealed class SaveExitSync(
    SaveContextResolver resolver,
    UploadPlanner planner,
    SaveUploader uploader,
    PlaytimeSync playtime)
{
}
