/*
 * Chooses between ControllerKind.PlayStation and ControllerKind.Xbox from raw-input HID device
 * names. DeviceNames calls user32 twice, first for the count and then into an unmanaged buffer,
 * keeps the HID entries and asks NameOf for each name. Detect tests each name with
 * IsPlayStationPad, and off Windows it makes no native call and returns Xbox.
 */
using System.Runtime.InteropServices;

namespace ZaldeTro.Core;

/// <summary>Tells an Xbox controller from a PlayStation one by the HID device names the PC has enumerated.</summary>
public sealed class HidControllerKindSource
{
    private struct DeviceEntry
    {
        public nint Handle;
        public uint Type;
    }

    private const uint DeviceNameCommand = 0x20000007;
    private const uint HidType = 2;

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetRawInputDeviceList(nint list, ref uint count, uint size);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern uint GetRawInputDeviceInfo(nint device, uint command, System.Text.StringBuilder? data, ref uint size);

    /// A PlayStation pad where one is present, the Xbox layout otherwise.
    public ControllerKind Detect()
        => OperatingSystem.IsWindows() && DeviceNames().Any(IsPlayStationPad)
            ? ControllerKind.PlayStation : ControllerKind.Xbox;

    /// <summary>
    /// Matching ignores case: the name must hold the vendor string and at least one of the listed
    /// product strings.
    /// </summary>
    public static bool IsPlayStationPad(string deviceName)
        => deviceName.Contains("VID_054C", StringComparison.OrdinalIgnoreCase)
            && new[] { "PID_05C4", "PID_09CC", "PID_0BA0", "PID_0CE6", "PID_0DF2" }
                .Any(pid => deviceName.Contains(pid, StringComparison.OrdinalIgnoreCase));

    private static IEnumerable<string> DeviceNames()
    {
        uint size = (uint)Marshal.SizeOf<DeviceEntry>();
        uint count = 0;
        // A nonzero return or an empty list yields no names, so Detect falls back to Xbox.
        if (GetRawInputDeviceList(nint.Zero, ref count, size) != 0 || count == 0)
        {
            return [];
        }

        nint buffer = Marshal.AllocHGlobal((int)(count * size));
        try
        {
            // ToList runs the whole query before the finally block frees the buffer, because a
            // lazy sequence would read that memory after its release.
            return GetRawInputDeviceList(buffer, ref count, size) == uint.MaxValue
                ? []
                : Enumerable.Range(0, (int)count)
                    .Select(i => Marshal.PtrToStructure<DeviceEntry>(buffer + (int)(i * size)))
                    .Where(entry => entry.Type == HidType)
                    .Select(entry => NameOf(entry.Handle))
                    .OfType<string>()
                    .ToList();
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    private static string? NameOf(nint device)
    {
        uint size = 0;
        // The first call passes no buffer and only reports the needed length in size. The second
        // call fills a builder created with that capacity.
        if (GetRawInputDeviceInfo(device, DeviceNameCommand, null, ref size) != 0 || size == 0)
        {
            return null;
        }

        System.Text.StringBuilder data = new((int)size);
        return GetRawInputDeviceInfo(device, DeviceNameCommand, data, ref size) == uint.MaxValue
            ? null : data.ToString();
    }
}
