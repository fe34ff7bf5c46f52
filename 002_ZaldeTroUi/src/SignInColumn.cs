/*
 * Wraps a fixed-width, centred StackPanel in a ScrollViewer that scrolls only vertically. Children
 * written in markup go into that StackPanel through the Content-marked Children property.
 */
using System;

using Avalonia;
using Avalonia.Controls;

namespace ZaldeTro.Ui;

/// <summary>
/// A narrow column in the middle of a scrollable page, so a sign-in page isn't
/// stretched across a wide screen.
/// </summary>
public class SignInColumn : ScrollViewer
{
	public const double ColumnWidth = 560;

	public static readonly StyledProperty<double> SpacingProperty =
		AvaloniaProperty.Register<SignInColumn, double>(nameof(Spacing), 12);

	private readonly StackPanel _column;

	static SignInColumn()
	{
		// The inner panel isn't bound to Spacing, so this class handler copies every new value
		// across. It falls back to 12 if the new value is not a double.
		SpacingProperty.Changed.AddClassHandler<SignInColumn>(
			(page, e) => page._column.Spacing = e.NewValue as double? ?? 12);
	}

	public SignInColumn()
	{
		// Spacing here reads the property's current value at construction. That is the default of
		// 12 unless a style has already set it.
		_column = new StackPanel
		{
			Width = ColumnWidth,
			VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
			HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
			Spacing = Spacing
		};

		HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled;
		VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;

		Content = _column;
	}

	/// <summary>
	/// Styled as a plain ScrollViewer, so it uses the standard scroll viewer theme.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(ScrollViewer);

	[Avalonia.Metadata.Content]
	public Controls Children => _column.Children;

	public double Spacing
	{
		get => GetValue(SpacingProperty);
		set => SetValue(SpacingProperty, value);
	}
}
