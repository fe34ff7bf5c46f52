/*
 * Adds a glyph and an animated Expansion value to a CoverButton. Setting Expansion starts a cubic
 * ease-out transition lasting CartridgeMetrics.Motion. Each intermediate value asks the parent to
 * re-arrange, which lets ShelfPanel widen the tile smoothly instead of jumping.
 */
using System;

using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace ZaldeTro.Ui;

/// <summary>
/// A shelf tile: a <see cref="CoverButton"/> with an optional glyph, and an expansion the
/// shelf widens it by, animated whenever it changes.
/// </summary>
public class ShelfItem : CoverButton
{
	public static readonly StyledProperty<string?> GlyphProperty =
		AvaloniaProperty.Register<ShelfItem, string?>(nameof(Glyph));

	public static readonly StyledProperty<double> ExpansionProperty =
		AvaloniaProperty.Register<ShelfItem, double>(nameof(Expansion));

	public ShelfItem()
	{
		// Each instance gets its own transition list. Any later assignment to Transitions replaces
		// this list and drops the animation.
		Transitions =
		[
			new DoubleTransition
			{
				Property = ExpansionProperty,
				Duration = CartridgeMetrics.Motion,
				Easing = new CubicEaseOut()
			}
		];
	}

	public string? Glyph
	{
		get => GetValue(GlyphProperty);
		set => SetValue(GlyphProperty, value);
	}

	public double Expansion
	{
		get => GetValue(ExpansionProperty);
		set => SetValue(ExpansionProperty, value);
	}

	protected override Type StyleKeyOverride => typeof(ShelfItem);

	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
	{
		base.OnPropertyChanged(change);

		// The ":tile" pseudo-class lets styles tell glyph tiles apart from cover tiles.
		if (change.Property == GlyphProperty)
			PseudoClasses.Set(":tile", Glyph is not null);

		// Only arrangement is invalidated, because the panel derives width from Expansion in
		// ArrangeOverride while measurement does not depend on it.
		if (change.Property == ExpansionProperty)
			(this.GetVisualParent() as Layoutable)?.InvalidateArrange();
	}
}
