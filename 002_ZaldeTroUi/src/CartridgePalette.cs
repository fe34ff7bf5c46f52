using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace ZaldeTro.Ui;

/// <summary>The cartridge colour palette: light glass over a near-black page.</summary>
public static class CartridgePalette
{
    public static IBrush Page { get; } = Solid("#0E1117");
    public static IBrush Glass { get; } = Solid("#26FFFFFF");
    public static IBrush GlassLit { get; } = Solid("#40FFFFFF");
    public static IBrush GlassPressed { get; } = Solid("#1AFFFFFF");
    public static IBrush Row { get; } = Solid("#12FFFFFF");
    public static IBrush Selected { get; } = Solid("#F2F4F7");
    public static IBrush SelectedText { get; } = Solid("#11141A");
    public static IBrush Coral { get; } = Solid("#FF7262");
    public static IBrush SoftText { get; } = Solid("#9BA4B2");
    public static IBrush LightGray { get; } = Solid("#CDD2DA");
    public static IBrush InfoPanel { get; } = Solid("#B3151A22");
    public static IBrush Dialog { get; } = Solid("#F21A1F28");
    public static IBrush Scrim { get; } = Solid("#B3000000");

    static IBrush Solid(string color) => new ImmutableSolidColorBrush(Color.Parse(color));
}

/// <summary>Layout and motion constants of the cartridge screens.</summary>
public static class CartridgeMetrics
{
    public static TimeSpan Motion { get; } = TimeSpan.FromMilliseconds(180);
    public static Thickness PageMargin { get; } = new(96, 64, 96, 56);
    public static double ContentWidth { get; } = 1200;
    public static Thickness ListEdgeMargin { get; } = new(16, 24, 16, 16);
}

public static class CartridgeGradients
{
    /// <summary>Darkens a game's artwork from the left, under the text column.</summary>
    public static IBrush GameSide { get; } = new LinearGradientBrush
    {
        StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
        EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative),
        GradientStops =
        {
            new GradientStop(Color.Parse("#F20E1117"), 0),
            new GradientStop(Color.Parse("#B30E1117"), 0.45),
            new GradientStop(Color.Parse("#000E1117"), 1),
        },
    }.ToImmutable();
}
