/*
 * A cover button that carries a Status string and animates each RenderTransform change over
 * CartridgeMetrics.Motion with cubic ease-out.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;

namespace ZaldeTro.Ui;

public class GameTile : CoverButton
{
    public static readonly StyledProperty<string?> StatusProperty =
        AvaloniaProperty.Register<GameTile, string?>(nameof(Status));

    public GameTile()
    {
        Transitions = new Transitions
        {
            new TransformOperationsTransition
            {
                Property = RenderTransformProperty,
                Duration = CartridgeMetrics.Motion,
                Easing = new CubicEaseOut()
            }
        };
    }

    public string? Status
    {
        get => GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    /// <summary>
    /// Pins the style key to GameTile, so styles written for GameTile apply to it and to any
    /// subclass.
    /// </summary>
    protected override System.Type StyleKeyOverride => typeof(GameTile);
}
