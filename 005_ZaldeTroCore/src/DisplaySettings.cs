/*
 * Stores the layout choices for opening and closing, and the window mode, as plain strings; ModeOf
 * turns a layout string into a LayoutMode.
 */
using System.Text.Json.Serialization;

namespace ZaldeTro.Core;

public record DisplaySettings(
    string OnOpen = LayoutChoice.Extend,
    string OnOpenWithoutPcDisplay = LayoutChoice.CartridgeOnly,
    string OnClose = LayoutChoice.PcOnly,
    string WindowMode = WindowModes.Fullscreen);

public static class LayoutChoice
{
    public const string Extend = "extend";
    public const string Duplicate = "duplicate";
    public const string CartridgeOnly = "television";
    public const string PcOnly = "internal";
    public const string Keep = "keep";

    /// <summary>
    /// Any unlisted string, Keep included, maps to LayoutMode.Keep rather than throwing.
    /// </summary>
    public static LayoutMode ModeOf(string choice) => choice switch
    {
        Extend => LayoutMode.Extend,
        Duplicate => LayoutMode.Duplicate,
        CartridgeOnly => LayoutMode.CartridgeOnly,
        PcOnly => LayoutMode.PcOnly,
        _ => LayoutMode.Keep,
    };
}
