// Part of the Windows stand-ins: the record each recording stand-in here keeps of what it was asked.
namespace ZaldeTro.WindowsStandIns;

/// <summary>
/// What a recording stand-in was asked, newest last, for tests to read. Only the latest entries are kept,
/// since the app asks some of them every controller frame.
/// </summary>
public sealed class Recorded<T>
{
    private const int Kept = 1000;

    private readonly List<T> _items = [];

    public void Add(T item)
    {
        lock (_items)
        {
            if (_items.Count == Kept) _items.RemoveAt(0);
            _items.Add(item);
        }
    }

    public IReadOnlyList<T> Items
    {
        get { lock (_items) return [.. _items]; }
    }
}
