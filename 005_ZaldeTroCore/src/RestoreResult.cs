namespace ZaldeTro.Core;

/// <summary>
/// Outcome of putting a playthrough save back onto the device.
/// </summary>
/// <param name="ContentHash">Hash of the save as it now stands; null when <see cref="Error"/> is set.</param>
/// <param name="Error">Shown to the player when the save could not be put back.</param>
public record RestoreResult(string? ContentHash, string? Error)
{
    public bool IsDone => Error is null;

    public static RestoreResult Ok(string contentHash) => new(contentHash, null);

    public static RestoreResult Fail(string error) => new(null, error);
}
