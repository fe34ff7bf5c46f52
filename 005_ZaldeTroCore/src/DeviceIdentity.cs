/*
 * Reads the device id from the device file. When none is stored or it fails validation, it makes a
 * new one and writes it back.
 */
using static System.Environment;
using ZaldeTro.Contracts;

namespace ZaldeTro.Core
{
    /// A stable identifier for this machine that survives a restart.
    public sealed class DeviceIdentity
    {
        private AppDataPaths _paths;
        private AtomicJsonStore _json;

        public DeviceIdentity(AppDataPaths paths, AtomicJsonStore json)
        {
            _paths = paths;
            _json = json;
        }

        public string Name => MachineName;

        public async Task<string> GetIdAsync(CancellationToken ct)
        {
            var stored = await _json.ReadAsync<Stored>(_paths.DeviceFile, ct);
            if (stored is not null && SafeId.IsValid(stored.DeviceId))
            {
                return stored.DeviceId;
            }

            var slug = Slug.From(MachineName, 40);
            // The N format gives 32 hex digits, and dropping the last 24 leaves the slug, a hyphen
            // and 8 hex digits; an empty slug becomes pc, as in pc-1a2b3c4d.
            var id = $"{(slug.Length == 0 ? "pc" : slug)}-{Guid.NewGuid():N}"[..^24];
            await _json.WriteAsync(_paths.DeviceFile, new Stored(id), ct);
            return id;
        }

        private record Stored(string DeviceId);
    }
}
