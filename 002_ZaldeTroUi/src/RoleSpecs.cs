using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Linq;

namespace ZaldeTro.Ui;

/// <summary>
/// What one colour cell means, as data and not as XAML style keys.
/// Colours are named rather than literals: the palette belongs to the
/// cartridge.
/// </summary>
/// <remarks>
/// A colour cell is either <c>-</c> or <c>Fill/Text</c>, optionally followed
/// by an opacity: <c>Glass/White@0.4</c>.
/// </remarks>
public sealed record RoleLook(string Fill, string Text, double Opacity)
{
    public IBrush FillBrush => Fill == "Transparent"
        ? Brushes.Transparent
        : Named(Fill);

    public IBrush TextBrush => Named(Text);

    /// <summary>Read a cell, or <c>null</c> for <c>-</c>.</summary>
    public static RoleLook Parse(string cell)
    {
        if (cell == "-")
            return null;
        var opacity = 1.0;
        var at = cell.IndexOf('@');
        if (at >= 0)
        {
            opacity = double.Parse(cell[(at + 1)..],
                System.Globalization.CultureInfo.InvariantCulture);
            cell = cell[..at];
        }
        var parts = cell.Split('/');
        return new RoleLook(parts[0], parts[1], opacity);
    }

    private static IBrush Named(string name) => name switch
    {
        "Glass" => CartridgePalette.Glass,
        "GlassLit" => CartridgePalette.GlassLit,
        "GlassPressed" => CartridgePalette.GlassPressed,
        "Row" => CartridgePalette.Row,
        "Selected" => CartridgePalette.Selected,
        "Coral" => CartridgePalette.Coral,
        "White" => Brushes.White,
        "Soft" => CartridgePalette.SoftText,
        "Dark" => CartridgePalette.SelectedText,
        _ => throw new ArgumentException($"Unknown colour {name}."),
    };
}

/// <summary>
/// One widget role: everywhere it appears, in all states.
/// Every state cell is <c>-</c> or a colour (<see cref="RoleLook"/>).
/// </summary>
public sealed record RoleSpec(
    string Name, InteractionRole Role, bool Danger,
    string Rest, string Hover, string Pressed, string Focus,
    string Chosen, string Disabled)
{
    /// <summary>The cell this state's display uses; any state not listed
    /// falls back to the disabled cell.</summary>
    public string Cell(InteractionState state) => state switch
    {
        InteractionState.Rest => Rest,
        InteractionState.Hover => Hover,
        InteractionState.Pressed => Pressed,
        InteractionState.Focus => Focus,
        InteractionState.Chosen => Chosen,
        _ => Disabled,
    };
}

/// <summary>
/// A widget as a cartridge library member: a rest cell and a lit cell.
/// </summary>
public sealed record CartridgeRoleSpec(
    string Name, InteractionRole Role, bool Danger,
    string Rest, string Lit);

public static class RoleSpecs
{
    public static RoleSpec For(InteractionRole role, bool danger)
        => Kit.FirstOrDefault(s => s.Role == role && s.Danger == danger)
            ?? Kit.First(s => s.Role == role);

    public static System.Collections.Generic.IReadOnlyList<RoleSpec> Kit { get; } =
    [
        new("action", InteractionRole.Action, false, "Glass/White", "GlassLit/White", "GlassPressed/White", "Selected/Dark", "-", "Glass/White@0.4"),
        new("action danger", InteractionRole.Action, true, "Glass/Coral", "Coral/Dark", "Coral/Dark", "Coral/Dark", "-", "Glass/Coral@0.4"),
        // A chosen nav pill is the selection cell, dark text included.
        new("nav", InteractionRole.Nav, false, "Transparent/Soft", "GlassLit/White", "GlassPressed/White", "Selected/Dark", "Selected/Dark", "Transparent/Soft@0.4"),
        new("choice", InteractionRole.Choice, false, "Glass/White", "GlassLit/White", "-", "Selected/Dark", "Selected/Dark", "Glass/White@0.4"),
        new("row", InteractionRole.Row, false, "Row/White", "GlassLit/White", "GlassPressed/White", "Selected/Dark", "-", "Row/White@1"),
        new("menuitem", InteractionRole.MenuItem, false, "Transparent/White", "GlassLit/White", "GlassPressed/White", "Selected/Dark", "-", "Transparent/White@0.4"),
        new("menuitem danger", InteractionRole.MenuItem, true, "Transparent/Coral", "GlassLit/Coral", "GlassPressed/Coral", "Coral/Dark", "-", "Transparent/Coral@0.4"),
        new("field", InteractionRole.Field, false, "Glass/White", "GlassLit/White", "-", "Selected/Dark", "-", "Glass/White@0.4"),
        new("link", InteractionRole.Link, false, "Transparent/Soft", "GlassLit/White", "GlassPressed/White", "Selected/Dark", "-", "Transparent/Soft@0.4"),
        new("tile", InteractionRole.Tile, false, "-", "-", "-", "-", "-", "-"),
    ];

    public static System.Collections.Generic.IReadOnlyList<CartridgeRoleSpec> Cartridge { get; } =
    [
        new("action", InteractionRole.Action, false, "Glass/White", "Selected/Dark"),
        new("action danger", InteractionRole.Action, true, "Glass/Coral", "Coral/Dark"),
        new("field", InteractionRole.Field, false, "Glass/White", "Selected/Dark"),
        new("tile", InteractionRole.Tile, false, "-", "Selected/Dark"),
    ];
}

public enum InteractionRole { Action, Nav, Choice, Row, MenuItem, Field, Link, Tile }

public enum InteractionState { Rest, Hover, Pressed, Focus, Chosen, Disabled }
