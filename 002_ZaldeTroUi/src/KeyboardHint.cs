/*
 * Two fixed lists pair a controller input name with the label shown for it on the on-screen
 * keyboard, one for console and one for desktop.
 */
using System.Collections.Generic;

namespace ZaldeTro.Ui;

public sealed record KeyboardHint(string Input, string Label)
{
    // Desktop supplies a physical keyboard. Every modifier the console also offers is still listed.
    public static IReadOnlyList<KeyboardHint> Console { get; } =
    [
        new("accept", "Type"),
        new("west", "Delete"),
        new("north", "Space"),
        new("l2", "Shift"),
        new("l1", "Left"),
        new("r1", "Right"),
        new("desktop", "Done"),
        new("back", "Close")
    ];

    /// <summary>
    /// Holds the same entries as Console in a different order, plus r2 for Enter.
    /// </summary>
    public static IReadOnlyList<KeyboardHint> Desktop { get; } =
    [
        new("accept", "Type"),
        new("west", "Delete"),
        new("r2", "Enter"),
        new("l2", "Shift"),
        new("l1", "Left"),
        new("r1", "Right"),
        new("north", "Space"),
        new("desktop", "Done"),
        new("back", "Close")
    ];
}
