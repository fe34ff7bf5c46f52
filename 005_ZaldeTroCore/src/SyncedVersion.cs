namespace ZaldeTro.Core;

/// <summary>
/// The last version of a run the Hub acknowledged for one login on this app. A download that
/// finds the Hub on the same version has nothing to do.
/// </summary>
/// <param name="Revision">The version number the Hub gave it.</param>
/// <param name="ContentHash">The content hash the Hub holds for it.</param>
public record SyncedVersion(int Revision, string ContentHash)
{
}
