namespace ZaldeTro.Core;

/// Turns the key pressed into keystrokes: one when it lands, then a steady
/// repeat after a short delay while it stays down.
public sealed class KeyRepeat
{
    private static readonly TimeSpan First = TimeSpan.FromMilliseconds(450);
    private static readonly TimeSpan Next = TimeSpan.FromMilliseconds(120);

    private ushort _key;
    private DateTimeOffset _due;

    public void Reset() => _key = 0;

    public void Update(ushort held, DateTimeOffset now, Action<ushort> emit)
    {
        if (held == 0 || held != _key)
        {
            _key = held;
            if (held == 0)
            {
                return;
            }
            emit(held);
            _due = now + First;
        }
        else if (now >= _due)
        {
            emit(held);
            _due = now + Next;
        }
    }
}
