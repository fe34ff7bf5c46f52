/*
 * Reads XInput state for up to four controller slots, and XInputFrame turns each state into a
 * ControllerFrame. TryGet reports false for any nonzero result or a missing DLL, so callers simply
 * skip that slot.
 */
using System;
using System.Runtime.InteropServices;

namespace ZaldeTro.Core;

/// <summary>
/// XInput at ordinal 100: XInputGetState that also reports the guide button.
/// </summary>
internal static class XInputNative
{
    public const int Controllers = 4;

    /// <summary>
    /// Sequential layout keeps the field order the native function writes into.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct State
    {
        public uint PacketNumber;
        public ushort Buttons;
        public byte LeftTrigger;
        public byte RightTrigger;
        public short ThumbLX, ThumbLY, ThumbRX, ThumbRY;
    }

    [DllImport("xinput1_4.dll", EntryPoint = "#100")]
    private static extern uint GetStateEx(uint userIndex, out State state);

    public static bool TryGet(int index, out State state)
    {
        // Only a zero return counts as success, and any other code means the slot is skipped.
        try { return GetStateEx((uint)index, out state) == 0; }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException)
        {
            state = default;
            return false;
        }
    }
}

internal static class XInputFrame
{
    public static ControllerFrame From(XInputNative.State s)
    {
        bool Held(int bit) => (s.Buttons & bit) != 0;
        // The Y axes are negated after conversion, and each trigger byte is scaled to 0..1: 255
        // becomes 1.0 and 128 becomes about 0.502.
        return new ControllerFrame(
            Held(0x1000), Held(0x2000), Held(0x4000), Held(0x8000),
            Held(0x20), Held(0x10),
            Held(0x0100), Held(0x0200),
            Held(0x1), Held(0x2), Held(0x4), Held(0x8),
            PadAxes.Stick(s.ThumbLX), -PadAxes.Stick(s.ThumbLY),
            PadAxes.Stick(s.ThumbRX), -PadAxes.Stick(s.ThumbRY),
            s.LeftTrigger / 255f, s.RightTrigger / 255f,
            Held(0x400));
    }
}
