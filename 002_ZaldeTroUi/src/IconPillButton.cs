/*
 * A pill button whose content is built in code from an icon asset, an optional label and an icon
 * size, while its own look comes from the PillButton styles. Each change to any of the three
 * properties discards the old content and builds a new icon, shown alone or followed by a label.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace ZaldeTro.Ui;

public class IconPillButton : PillButton
{
    public static readonly StyledProperty<string?> AssetProperty =
        AvaloniaProperty.Register<IconPillButton, string?>(nameof(Asset));

    public static readonly StyledProperty<string?> TextProperty =
        AvaloniaProperty.Register<IconPillButton, string?>(nameof(Text));

    public static readonly StyledProperty<double> IconSizeProperty =
        AvaloniaProperty.Register<IconPillButton, double>(nameof(IconSize), 24);

    /// <summary>
    /// Content is built only when one of these properties changes, so a button that never sets any
    /// of them keeps whatever Content it was given.
    /// </summary>
    static IconPillButton()
    {
        AssetProperty.Changed.AddClassHandler<IconPillButton>((button, _) => button.Rebuild());
        TextProperty.Changed.AddClassHandler<IconPillButton>((button, _) => button.Rebuild());
        IconSizeProperty.Changed.AddClassHandler<IconPillButton>((button, _) => button.Rebuild());
    }

    protected override System.Type StyleKeyOverride => typeof(PillButton);

    public string? Asset
    {
        get => GetValue(AssetProperty);
        set => SetValue(AssetProperty, value);
    }

    public string? Text
    {
        get => GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    public double IconSize
    {
        get => GetValue(IconSizeProperty);
        set => SetValue(IconSizeProperty, value);
    }

    private void Rebuild()
    {
        var icon = new UiIcon(Asset ?? string.Empty, IconSize);
        // Null or empty text yields the bare icon, with no panel and no label.
        if (string.IsNullOrEmpty(Text))
        {
            Content = icon;
            return;
        }

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 14 };
        panel.Children.Add(icon);
        panel.Children.Add(new PillLabel { Text = Text });
        Content = panel;
    }
}
