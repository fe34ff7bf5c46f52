/*
 * Tags controls with a string key through an attached property and moves keyboard focus to the
 * descendant carrying a given key, so focus can be restored after the controls were rebuilt.
 */
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace ZaldeTro.Ui;

/// <summary>Stable keys let reconstructed collections restore focus without object identity.</summary>
public static class FocusKeys
{
    public static readonly AttachedProperty<string?> KeyProperty =
        AvaloniaProperty.RegisterAttached<Control, string?>("Key", typeof(FocusKeys));

    public static string? GetKey(Control control) => control.GetValue(KeyProperty);
    public static void SetKey(Control control, string? value) =>
        control.SetValue(KeyProperty, value);

    /// <summary>
    /// Candidates are type-T descendants in visual-tree order that can take focus right now; a null
    /// or unmatched key falls back to the first one, and the result is true only if a candidate
    /// exists and accepted focus.
    /// </summary>
    public static bool Focus<T>(Visual root, string? key) where T : InputElement
    {
        var elements = root.GetVisualDescendants().OfType<T>()
            .Where(c => c.Focusable && c.IsEffectivelyEnabled && c.IsEffectivelyVisible)
            .ToList();
        var element = elements.FirstOrDefault(c =>
            key is not null && c is Control control && GetKey(control) == key)
            ?? elements.FirstOrDefault();
        return element?.Focus(NavigationMethod.Directional) == true;
    }
}
