/*
 * Mirrors two boolean styled properties of a content row into the :current and :inset
 * pseudo-classes, so theme styles can draw the divider and highlight by selector instead of
 * binding to the properties.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace ZaldeTro.Ui;

/// <summary>One row of a horizontally-divided card. Theme supplies the divider and highlight.</summary>
public class DividedRow : ContentControl
{
    public static readonly StyledProperty<bool> IsCurrentProperty =
        AvaloniaProperty.Register<DividedRow, bool>(nameof(IsCurrent));

    public static readonly StyledProperty<bool> IsInsetProperty =
        AvaloniaProperty.Register<DividedRow, bool>(nameof(IsInset));

    /// <summary>
    /// The class handlers run on each instance's value change, and both defaults are false, so a
    /// row with neither property set carries neither pseudo-class and needs no initial sync.
    /// </summary>
    static DividedRow()
    {
        IsCurrentProperty.Changed.AddClassHandler<DividedRow>(
            (row, _) => row.PseudoClasses.Set(":current", row.IsCurrent));
        IsInsetProperty.Changed.AddClassHandler<DividedRow>(
            (row, _) => row.PseudoClasses.Set(":inset", row.IsInset));
    }

    public bool IsCurrent
    {
        get => GetValue(IsCurrentProperty);
        set => SetValue(IsCurrentProperty, value);
    }

    public bool IsInset
    {
        get => GetValue(IsInsetProperty);
        set => SetValue(IsInsetProperty, value);
    }
}
