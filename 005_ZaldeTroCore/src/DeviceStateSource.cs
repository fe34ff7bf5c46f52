using ZaldeTro.Contracts;

namespace ZaldeTro.Core
{
    /// The current state of this machine, replaced outright so a reader never sees a half-applied change.
    public sealed class DeviceStateSource
    {
        public event Action<DeviceState>? Changed;

        public void Set(DeviceState state)
        {
            if (state == Current)
            {
                return;
            }

            Current = state;
            Changed?.Invoke(state);
        }

        public DeviceState Current { get; private set; } = new(false, null, null);
    }
}
