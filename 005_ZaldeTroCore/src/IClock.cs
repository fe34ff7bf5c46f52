namespace ZaldeTro.Core;

/// <summary>
/// Time, so the timers can be tested without waiting for the real one to pass.
/// </summary>
public interface IClock
{
    DateTimeOffset UtcNow { get; }
}
