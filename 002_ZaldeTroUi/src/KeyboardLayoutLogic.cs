/*
 * Models a controller-driven on-screen keyboard. KeyboardLayout builds the key rows and their
 * horizontal geometry, and KeyboardState tracks the selected key and the shift and symbol modes
 * and turns key presses into KeyboardAction values for the host to apply to its text. Vertical
 * moves use the remembered x position of the last horizontal selection to land on the nearest key
 * in the new row, so key widths in the control row shape navigation. Rows are rebuilt from the
 * static strings on each access, so the state stores only indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldeTro.Ui;

public enum KeyboardActionKind { Character, Delete, Left, Right, Close }
public enum KeyboardKeyKind { Character, Symbols, Shift, Space, CaretLeft, CaretRight, Backspace, Done }
public enum ShiftMode { Off, Once, Caps }
public sealed record KeyboardAction(KeyboardActionKind Kind, string Text = "");
public sealed record KeyboardKey(string Label, KeyboardKeyKind Kind, double Width = 80);

public static class KeyboardLayout
{
    static readonly string[] Letters =
    [
        "1234567890",
        "qwertyuiopå",
        "asdfghjklæø",
        "zxcvbnm,.?!"
    ];
    static readonly string[] Symbols =
    [
        "1234567890",
        "@#$%&*()[]",
        "!?+-=/:;_\\",
        "\"'€£<>.,~^"
    ];

    /// <summary>
    /// Returns five rows: four character rows of 80-wide keys, one per string, then the control
    /// row; the digit row is index 0 in both sets.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<KeyboardKey>> Rows(bool symbols)
    {
        var rows = new List<IReadOnlyList<KeyboardKey>>();
        rows.AddRange((symbols ? Symbols : Letters).Select(row =>
        {
            var keys = new List<KeyboardKey>();
            keys.AddRange(row.Select(c => Character(c)));
            return keys;
        }));
        rows.Add(ControlRow(symbols));
        return rows;
    }

    static KeyboardKey Character(char c) =>
        new(c.ToString(), KeyboardKeyKind.Character);

    static IReadOnlyList<KeyboardKey> ControlRow(bool symbols) =>
    [
        new(symbols ? "ABC" : "#+=", KeyboardKeyKind.Symbols, 100),
        new("Shift", KeyboardKeyKind.Shift, 110),
        new("Space", KeyboardKeyKind.Space, 240),
        new("←", KeyboardKeyKind.CaretLeft, 72),
        new("→", KeyboardKeyKind.CaretRight, 72),
        new("Delete", KeyboardKeyKind.Backspace, 120),
        new("Done", KeyboardKeyKind.Done, 110)
    ];

    /// <summary>
    /// Picks the key whose center is closest to x; the strict comparison keeps the earlier key on a
    /// tie, and an empty row returns 0.
    /// </summary>
    public static int Nearest(IReadOnlyList<KeyboardKey> row, double x)
    {
        var nearest = 0;
        for (var i = 0; i < row.Count; i++)
            if (Math.Abs(Center(row, i) - x) < Math.Abs(Center(row, nearest) - x))
                nearest = i;
        return nearest;
    }

    /// <summary>
    /// Each preceding key adds its width plus an 8-unit gap; for index 2 of 80-wide keys that is 2
    /// × 88 + 40 = 216.
    /// </summary>
    public static double Center(IReadOnlyList<KeyboardKey> row, int index) =>
        row.Take(index).Sum(k => k.Width + 8) + row[index].Width / 2;
}

public sealed class KeyboardState
{
    public bool Symbols { get; private set; }
    public ShiftMode Shift { get; private set; }
    public int Row { get; private set; } = 1;
    public int Column { get; private set; }
    /// <summary>
    /// Center of the key last chosen through Select; vertical moves leave it unchanged, so stepping
    /// through rows of different layout doesn't drift the column.
    /// </summary>
    double _x;
    public IReadOnlyList<IReadOnlyList<KeyboardKey>> Rows => KeyboardLayout.Rows(Symbols);
    public KeyboardKey Selected => Rows[Row][Column];
    public string TextOf(KeyboardKey key) => key.Kind switch
    {
        KeyboardKeyKind.Character =>
            Shift == ShiftMode.Off ? key.Label : key.Label.ToUpperInvariant(),
        KeyboardKeyKind.Shift => Shift switch { ShiftMode.Once => "Shift", ShiftMode.Caps => "Caps", _ => "shift" },
        _ => key.Label
    };
    public void Select(int row, int column)
    {
        var rows = Rows;
        Row = Math.Clamp(row, 0, rows.Count - 1);
        Column = Math.Clamp(column, 0, rows[Row].Count - 1);
        _x = KeyboardLayout.Center(rows[Row], Column);
    }
    public void Reset() { Symbols = false; Shift = ShiftMode.Off; Select(1, 0); }
    public void MoveHorizontal(int step) => Select(Row, Column + step);
    /// <summary>
    /// From å (row 1, column 10, x = 920) one step down lands on ø, and stepping on to the control
    /// row picks Done, whose center 817 is the closest.
    /// </summary>
    public void MoveVertical(int step)
    {
        var rows = Rows;
        var row = Math.Clamp(Row + step, 0, rows.Count - 1);
        Row = row;
        Column = KeyboardLayout.Nearest(rows[row], _x);
    }
    public KeyboardAction? Press() => Press(Selected);
    public KeyboardAction? Press(KeyboardKey key)
    {
        switch (key.Kind)
        {
            case KeyboardKeyKind.Character: return Type(TextOf(key));
            case KeyboardKeyKind.Space: return Type(" ");
            // Symbols and Shift only change state and return null, so the host has nothing to
            // apply.
            case KeyboardKeyKind.Symbols: Symbols = !Symbols; return null;
            case KeyboardKeyKind.Shift: Shift = (ShiftMode)(((int)Shift + 1) % 3); return null;
            case KeyboardKeyKind.Backspace: return new(KeyboardActionKind.Delete);
            case KeyboardKeyKind.CaretLeft: return new(KeyboardActionKind.Left);
            case KeyboardKeyKind.CaretRight: return new(KeyboardActionKind.Right);
            default: return new(KeyboardActionKind.Close);
        }
    }
    KeyboardAction? Type(string text)
    {
        // Once lasts for a single typed character or space, while Caps stays until Shift is
        // pressed again.
        if (Shift == ShiftMode.Once) Shift = ShiftMode.Off;
        return new(KeyboardActionKind.Character, text);
    }
}
