namespace ZaldeTro.Core;

/// <summary>Reads controllers from the primary source, switching to the fallback for good once it is unavailable.</summary>
public sealed class ControllerReader : IControllerReader
{
    private readonly IPadSource _primary;
    private readonly IPadSource _fallback;
    private bool _useFallback;

    public ControllerReader(IPadSource primary, IPadSource fallback)
    {
        _primary = primary;
        _fallback = fallback;
    }

    public IReadOnlyList<ControllerPad> Read()
    {
        if (!_useFallback)
        {
            IReadOnlyList<ControllerPad>? primary = _primary.Read();
            if (primary is not null)
            {
                return primary;
            }
            _useFallback = true;
        }
        return _fallback.Read() ?? [];
    }
}
