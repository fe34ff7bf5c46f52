/*
 * Supplies IClock with the machine's real current UTC time.
 */
namespace ZaldeTro.Core;

public sealed class SystemClock : IClock
{
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
