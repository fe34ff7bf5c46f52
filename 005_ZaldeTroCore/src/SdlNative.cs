/*
 * Declares the SDL3 functions that SdlPadSource calls. SDL is started once, then on each read
 * events are pumped and flushed, the list of connected ids is fetched, and gamepad handles are
 * opened, queried and closed. SdlPadKind turns SDL's integer gamepad type into a ControllerKind.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZaldeTro.Core;

/// <summary>
/// SDL3's gamepad API, read as polled state without SDL's own events.
/// </summary>
internal static class SdlNative
{
    /// <summary>
    /// The runtime's native loader resolves this name, and a missing library surfaces as
    /// DllNotFoundException at the first call.
    /// </summary>
    private const string Library = "SDL3";
    private const CallingConvention Cdecl = CallingConvention.Cdecl;

    /// <summary>
    /// U1 makes .NET read SDL's bool as one byte; the default bool marshalling reads a four-byte
    /// Win32 BOOL.
    /// </summary>
    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_SetHint")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool SetHint(
        [MarshalAs(UnmanagedType.LPUTF8Str)] string name,
        [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

    public const uint InitGamepad = 0x2000;

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_Init")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Init(uint flags);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_Quit")]
    public static extern void Quit();

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_PumpEvents")]
    public static extern void PumpEvents();

    /// <summary>
    /// Passing 0 and uint.MaxValue as the bounds covers every event type.
    /// </summary>
    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_FlushEvents")]
    public static extern void FlushEvents(uint minType, uint maxType);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_GetGamepads")]
    private static extern nint GetGamepads(out int count);

    /// <summary>SDL's allocator, not .NET's.</summary>
    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_free")]
    private static extern void Free(nint memory);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_OpenGamepad")]
    public static extern nint OpenGamepad(uint instanceId);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_CloseGamepad")]
    public static extern void CloseGamepad(nint gamepad);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_GamepadConnected")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Connected(nint gamepad);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_GetGamepadType")]
    public static extern int GamepadType(nint gamepad);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_GetGamepadButton")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Button(nint gamepad, int button);

    [DllImport(Library, CallingConvention = Cdecl, EntryPoint = "SDL_GetGamepadAxis")]
    public static extern short Axis(nint gamepad, int axis);

    /// <summary>
    /// SDL returns an array of count 32-bit ids, read here at a 4-byte stride: with count 2, the
    /// reads are at offsets 0 and 4. The array then goes back to SDL_free. A zero pointer returns
    /// an empty list and frees nothing.
    /// </summary>
    public static List<uint> ConnectedIds()
    {
        List<uint> ids = [];
        nint list = GetGamepads(out int count);
        if (list == 0) return ids;
        for (int i = 0; i < count; i++) ids.Add((uint)Marshal.ReadInt32(list, i * 4));
        Free(list);
        return ids;
    }
}

/// <summary>SDL3's gamepad types as our vocabulary.</summary>
public static class SdlPadKind
{
    /// <summary>
    /// Any type value not listed, such as 0 or 1, maps to Other.
    /// </summary>
    public static ControllerKind From(int type) => type switch
    {
        2 or 3 => ControllerKind.Xbox,
        4 or 5 or 6 => ControllerKind.PlayStation,
        7 or 8 or 9 or 10 => ControllerKind.Switch,
        _ => ControllerKind.Other,
    };
}
