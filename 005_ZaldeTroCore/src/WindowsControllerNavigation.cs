using ZaldeTro.Contracts;

namespace ZaldeTro.Core;

/// <summary>
/// The on/off state read from the machine, cached briefly so the foreground poller asks once per surface change rather than
/// once per poll.
/// </summary>
public sealed class WindowsControllerNavigation(IControllerNavigationSetting setting, IClock clock)
{
    /// <summary>How stale the last reading may be before it is thrown away.</summary>
    private static readonly TimeSpan MaxAge = TimeSpan.FromSeconds(5);

    private sealed record Reading(bool Off, DateTimeOffset At);

    private volatile Reading? _last;

    /// <summary>
    /// Whether Windows already owns its chords, which this host then has to stand aside for. Reuses the last reading while it
    /// is younger than <see cref="MaxAge"/>.
    /// </summary>
    public bool IsOff()
    {
        var now = clock.UtcNow;
        return _last is { } last && now - last.At < MaxAge ? last.Off : Read(now);
    }

    /// <summary>Reads the machine once and returns what it said.</summary>
    public bool Refresh() => Read(clock.UtcNow);

    private bool Read(DateTimeOffset now)
    {
        var off = setting.Read() is 0;
        _last = new Reading(off, now);
        return off;
    }
}
