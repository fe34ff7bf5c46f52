/*
 * Immutable application settings. Game folders and the startup and cartridge flags are positional
 * parameters. Display layout, television, controller, saves location and the per-display maps are
 * init-only properties with defaults, so a caller can change them with a with expression.
 */
using System;
using System.Collections.Generic;

namespace ZaldeTro.Core;

public record AppSettings(
    IReadOnlyList<string> GameFolders,
    bool RunInBackground = true,
    bool OpenCartridgeAtStartup = false,
    bool OpenCartridgeWithGuide = true,
    string? CartridgeDisplay = null,
    bool ReturnToCartridgeAfterGame = true)
{
    /// <summary>
    /// Has no game folders; every other value comes from the parameter and property defaults.
    /// </summary>
    public static AppSettings Default { get; } = new(Array.Empty<string>());

    public DisplaySettings Display { get; init; } = new(
        LayoutChoice.Extend, LayoutChoice.CartridgeOnly, LayoutChoice.PcOnly, WindowModes.Fullscreen);

    public TelevisionSettings Television { get; init; } = new(false, false);

    public bool ControlWindowsWithController { get; init; } = true;

    public string? SavesLocation { get; init; }

    public IReadOnlyDictionary<string, string> DisplayNames { get; init; } =
        new Dictionary<string, string>();

    public IReadOnlyDictionary<string, DisplayTelevision> DisplayTelevisions { get; init; } =
        new Dictionary<string, DisplayTelevision>();

    public IReadOnlyList<KnownDisplay> KnownDisplays { get; init; } = Array.Empty<KnownDisplay>();
}
