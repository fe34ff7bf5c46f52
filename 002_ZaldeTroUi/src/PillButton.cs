using Avalonia;
using Avalonia.Controls;

namespace ZaldeTro.Ui;

/// <summary>The pill-shaped action button (<c>list</c> class: a wide list row).</summary>
public class PillButton : Button
{
    protected override Type StyleKeyOverride => typeof(PillButton);
}

/// <summary>A pill-shaped text field; the pad's accept opens the on-screen keyboard on it.</summary>
public class PillTextBox : TextBox
{
    // Fluent's TextBox theme, dressed by the styles' TextBox.pill (type selectors see only the style key).
    public PillTextBox() => Classes.Add("pill");

    protected override Type StyleKeyOverride => typeof(TextBox);
}

/// <summary>The label text of a pill.</summary>
public class PillLabel : TextBlock
{
}

/// <summary>A named icon of the given size. There are no icon assets: it draws a blank placeholder.</summary>
public class UiIcon : Border
{
    public UiIcon(string asset, double size)
    {
        Width = size;
        Height = size;
    }
}
