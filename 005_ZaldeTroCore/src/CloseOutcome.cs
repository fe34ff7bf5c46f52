namespace ZaldeTro.Core;

/// <summary>
/// What happened on one screen when the whole Console was asked to close.
/// </summary>
public enum CloseOutcome
{
    Done,
    WillNotClose,
    StartedElsewhere
}
