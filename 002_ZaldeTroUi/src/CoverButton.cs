using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace ZaldeTro.Ui;

/// <summary>A button showing a game's cover art, its title standing in while there is none.</summary>
public class CoverButton : Button
{
    public static readonly StyledProperty<string?> TitleProperty =
        AvaloniaProperty.Register<CoverButton, string?>(nameof(Title));

    public static readonly StyledProperty<IImage?> CoverProperty =
        AvaloniaProperty.Register<CoverButton, IImage?>(nameof(Cover));

    public string? Title
    {
        get => GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public IImage? Cover
    {
        get => GetValue(CoverProperty);
        set => SetValue(CoverProperty, value);
    }

    protected override Type StyleKeyOverride => typeof(CoverButton);
}
