namespace ZaldeTro.Core;

public record DeviceTimings(TimeSpan Ping, TimeSpan FirstRetry, TimeSpan LongestRetry, TimeSpan SleepDelay)
{
    public static DeviceTimings Default { get; } = new(
        TimeSpan.FromSeconds(20),
        TimeSpan.FromSeconds(2),
        TimeSpan.FromSeconds(60),
        TimeSpan.FromSeconds(1));

    // The wait before the n-th retry: from FirstRetry doubling up to the cap, never beyond LongestRetry.
    public TimeSpan RetryAfter(int failures)
        => TimeSpan.FromTicks(Math.Min(LongestRetry.Ticks, FirstRetry.Ticks << Math.Min(failures, 16)));
}
