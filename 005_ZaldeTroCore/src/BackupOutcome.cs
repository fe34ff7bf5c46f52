namespace ZaldeTro.Core;

/// <summary>
/// What came of backing a game up, as opposed to the message that describes it.
/// </summary>
public enum BackupOutcome
{
    Done,
    NothingToBackUp,
    Failed
}
